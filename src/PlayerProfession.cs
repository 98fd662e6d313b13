/*
 * Holds a player's profession record and posts chat notices when an update raises experience or
 * level. SetData compares the incoming record with the current one before replacing it, so the
 * first call, made while core is still null, shows nothing.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class PlayerProfession
{
    public DefPlayerProfession core;
    private string _name;

    public PlayerProfession() { }
    public PlayerProfession(DefPlayerProfession raw)
    {
        SetData(raw, 0);
    }

    /// <summary>
    /// Both checks must run before core is replaced, because they compare raw against the old
    /// values.
    /// </summary>
    public void SetData(DefPlayerProfession raw, int exp = 0)
    {
        CheckNewExp(raw);
        CheckNewLevel(raw);
        this.core = raw;
    }

    public int GetExpNeeded()
    {
        return core.profession.GetExpLevel(core.level);
    }
    /// <summary>
    /// On a level rise it first shows experience equal to the amount needed for the current level,
    /// then the new level. GetExpNeeded still reads the old core's level here.
    /// </summary>
    private void CheckNewLevel(DefPlayerProfession raw)
    {
        if (this.core == null) return;
        if (raw.level <= this.core.level) return;

        ChatController.ShowProfessionExperience(this, GetExpNeeded());
        ChatController.ShowProfessionNewLevel(this);
    }

    /// <summary>
    /// Reports an experience gain only when the level did not rise; a rise is left to
    /// CheckNewLevel, so each update posts at most one experience notice.
    /// </summary>
    private void CheckNewExp(DefPlayerProfession raw)
    {
        if (this.core == null) return;
        if (raw.level > this.core.level) return;
        if (raw.experience <= this.core.experience) return;

        ChatController.ShowProfessionExperience(this, raw.experience);
    }

    /// <summary>
    /// True when the profession's resource list has an entry for resource_id.
    /// </summary>
    public bool CanGather(int resource_id)
    {
        return GetProfessionResource(resource_id) != null;
    }
    public DefProfessionResource GetProfessionResource(int resource_id)
    {
        // Uses the resources list that DefPlayerProfession caches on first read.
        return this.core.resources.Find(x => x.resource_id == resource_id);
    }

    /// <summary>
    /// The name is looked up once and cached; core must already be set.
    /// </summary>
    public string name
    {
        get
        {
            if (_name == null)
            {
                var raw = Client.DB.profession.Find(x => x.id == core.profession_id);
                _name = raw.name;
            }
            return _name;
        }
    }
}
