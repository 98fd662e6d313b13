/*
 * Serializable pair of a currency id and the quantity a player holds.
 */
using System;

[Serializable]
public class DefPlayerCurrency
{
    public int currency_id;
    public int qty;
}
