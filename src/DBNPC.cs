/*
 * Holds one non-player character's data row: shop and inn settings, map placement, image settings
 * and gossip lines. The name, shortname and gossip properties pick the Portuguese or English field
 * through GameData.LG.
 */
using System.Collections.Generic;
using UnityEngine;

public class DBNPC
{
    public int id;
    public int inn_price;
    public List<int> shop_ids;
    public bool image_flip;
    public int shop_quest_id;
    public bool wander;
    public string name_ptbr;
    public string name_enus;
    public string name_color;
    public string short_ptbr;
    public string short_enus;
    public int map_id;
    public Vector3Int map_pos;
    public string image_path;
    public string image_mode;
    public string image_facing;
    public List<string> gossip_ptbr;
    public List<string> gossip_enus;
    public List<string> condition;
    public Vector2Int image_pos;

    public string name => GameData.LG(name_ptbr, name_enus);
    public string shortname => GameData.LG(short_ptbr, short_enus);
    public List<string> gossip => GameData.LG(gossip_ptbr, gossip_enus);
}
