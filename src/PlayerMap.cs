/*
 * Pairs a player's map record with its map definition from Client.DB. The int constructor sets
 * only map_id, leaving the ids at 0 and fast_travel off.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerMap
{
    public DefPlayerMap core;
    public DefMap map;

    public PlayerMap(DefPlayerMap core)
    {
        this.core = core;
        map = Client.DB.map.Find(x => x.id == core.map_id);
    }

    public PlayerMap(int map_id)
    {
        core = new DefPlayerMap() { map_id = map_id };
        map = Client.DB.map.Find(x => x.id == core.map_id);
    }
}
