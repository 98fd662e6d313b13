/*
 * Serializable record of an item stack a player owns, extending DefGeneric, with quantity,
 * equipping unit, and quest and bound flags.
 */
using System;

[Serializable]
public class DefPlayerItem : DefGeneric
{
    public int id;
    public int player_id;
    public int item_id;
    public int qty;
    public int equipped_unit_id;
    public bool quest_item;
    public bool bound;
}
