/*
 * Serializable record of a card on a player unit with its rank; the empty constructor allows
 * creation without arguments.
 */
using System;

[Serializable]
public class DefUnitCard
{
    public int id;
    public int player_unit_id;
    public int card_id;
    public int rank;
    public DefUnitCard(){}
}
