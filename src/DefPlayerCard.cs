/*
 * Serializable record of a player's card stack: the card, its rank, the total quantity and how
 * many are equipped.
 */
using System;

[Serializable]
public class DefPlayerCard
{
    public int id;
    public int card_id;
    public int qty;
    public int rank;
    public int equipped;
}
