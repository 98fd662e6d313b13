/*
 * Holds a player's account and character data: appearance ids, equipped outfit slots, PvP stats,
 * map position and currencies.
 */
using UnityEngine;

public class DBPlayer
{
    public string username;
    public string charname;
    public int id;
    public int body;
    public int hair_style;
    public int hair_color;
    public int hair_shade;
    /// <summary>
    /// Outfit slots are nullable, so an empty slot is null rather than 0.
    /// </summary>
    public int? cloak_id;
    public int? hat_id;
    public int? face_id;
    public int? chest_id;
    public int? legs_id;
    public int? pet_id;
    public bool face_ontop;
    public int pvp_level;
    public int pvp_fame;
    public int current_map;
    public Vector3Int current_cell;
    public string map_facing;
    public int currency_gold;
    public int alpha_tokens;
    public string last_version;

    /// <summary>
    /// Falls back to username when charname is null or an empty string.
    /// </summary>
    public string name
    {
        get
        {
            if(charname != null && charname != "")
                return charname;
            return username;
        }
    }

}
