/*
 * Defines a resource row whose loot entries and representative item are read from Client.DB on
 * demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DBResource : DBGeneric<DefResource>
{
}

[Serializable]
public class DefResource : DefGeneric
{
    public string code;
    public string tile_full;
    public string tile_empty;
    public string animation;
    public int id;
    public int respawn;
    public int? part_quest_id;

    Item _item = null;
    public List<DefResourceLoot> _loot = null;

    public List<DefResourceLoot> loot
    {
        get
        {
            // An empty list is also refreshed, so a resource without loot queries resource_loot on
            // every read.
            if (_loot == null || _loot.Count == 0)
            {
                _loot = Client.DB.resource_loot.FindAll(x => x.resource_id == id);
            }
            return _loot;
        }
    }

    public Item item
    {
        get
        {
            if (_item == null)
            {
                // item is the first loot entry's item. It stays null while no loot exists and is
                // retried on the next read.
                if (loot != null && loot.Count > 0)
                {
                    _item = loot[0].item;
                }
            }
            return _item;
        }
    }
}
