/*
 * Plain data record for a player's unit: ids, level and experience, localized names, talent and
 * card rank tables, summon details, buffs and gear per item slot, with no logic beyond the name
 * lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefPlayerUnit : DefGeneric {
    public int id;
    public int player_id;
    public int job_id;
    public int level;
    public int experience;

    public float pr_hp;
    public float pr_ap;
    public float pr_mp;

    public string skin; //some native skins can be DataUnitClass/Generic
    public string name_ptbr;
    public string name_enus;
    /// <summary>
    /// The shown name is whatever GameData.LG returns when given both localized strings.
    /// </summary>
    public string name {
        get => GameData.LG(name_ptbr, name_enus);
    }

    //talent_id: rank~
    public Dictionary<int, int> talents;

    //card_id: science rank
    public Dictionary<int, int> ranks;

    //special unit, summoned by players
    public bool summon;
    public SummonQuality summon_quality;
    public int? summoner_id;

    public Dictionary<int, int> temp_buffs;
    public Dictionary<string, int> perm_buffs;

    public Dictionary<ItemSlot, int> gears;
}
