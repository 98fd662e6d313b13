using UnityEngine;
using UnityEngine.UI;
using System;

public class DBMap : DBGeneric<DefMap> { }
[Serializable()]
public class DefMap : DefGeneric
{
    public int id;
    public int dungeon_id;
    public MapType map_type;
    public MusicCode music_code;
    public string name_ptbr;
    public string name_enus;
    public string level_range;
    public Vector3Int world_pos;
    public Vector3Int warp_cell;
    public bool fast_travel;

    public string name { get { return GameData.LG(name_ptbr, name_enus); } }
    /// <summary>
    /// Translation key text with the level range added for every type but CITY, e.g.
    /// "$map_type_field ($lvl 5-10)".
    /// </summary>
    public string description
    {
        get
        {
            var text = "$map_type_" + map_type.ToString().ToLower();
            if (map_type != MapType.CITY)
                text = text + " ($lvl " + level_range + ")";
            return text;
        }
    }
}
