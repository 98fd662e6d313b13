/*
 * Serializable bundles of a player unit's core record and live stats: one for a battle unit
 * (adding growth, battle data, tag and job) and one for a summoned unit.
 */
using System;

[Serializable]
public class PackBattleUnit
{
    public DefPlayerUnit core;
    public int growth;
    public Stats liveStats;
    public BattleData battleData;
    public UnitTag unitTag;
    public DefJobMini job;
}

[Serializable]
public class PackSummonUnit
{
    public DefPlayerUnit core;
    public Stats liveStats;
}
