/*
 * Serializable bundle of a player unit's core record, growth, live stats, battle data and attached
 * cards.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PackPlayerUnit
{
    public DefPlayerUnit core;
    public int growth;
    public Stats liveStats;
    public BattleData battleData;
    public List<DefPlayerUnitCard> cards;
}
