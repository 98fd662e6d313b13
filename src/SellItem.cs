/*
 * Serializable pairing of a player item with the quantity to sell.
 */
using System;

[Serializable]
public class SellItem
{
    public PlayerItem pItem;
    public int qty;
}
