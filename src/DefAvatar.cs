/*
 * Defines avatar rows with localized name, title and description, plus their stat bonus rows. The
 * avatar_stat table links each stat row to its avatar through avatar_id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DBAvatar : DBGeneric<DefAvatar> { }
[System.Serializable()]
public class DefAvatar : DefGeneric
{
    public int id;
    public string code;
    public string name_ptbr;
    public string name_enus;
    public string title_ptbr;
    public string title_enus;
    public string description_ptbr;
    public string description_enus;

    public string name
    {
        get { return GameData.LG(name_ptbr, name_enus); }
    }
    public string title
    {
        get { return GameData.LG(title_ptbr, title_enus); }
    }
    public string description
    {
        get { return GameData.LG(description_ptbr, description_enus); }
    }

    private List<DefAvatarStat> _stats;
    /// <summary>
    /// Filled on first read with every avatar_stat row whose avatar_id equals this avatar's id.
    /// Later reads return the same list.
    /// </summary>
    public List<DefAvatarStat> stats
    {
        get
        {
            if (_stats == null)
                _stats = Client.DB.avatar_stat.FindAll(x => x.avatar_id == id);
            return _stats;
        }
    }
}

public class DBAvatarStat : DBGeneric<DefAvatarStat> { }
[System.Serializable()]
public class DefAvatarStat : DefGeneric
{
    public int id;
    public int avatar_id;
    public string atr;
    public bool party_wide;
    public float pr_bonus;
    public int abs_bonus;
}
