/*
 * Wraps a player's avatar record with its avatar definition, looked up from Client.DB by avatar_id
 * at construction. The int constructor makes a fresh entry at level 1 with no experience.
 */
using UnityEngine;

public class PlayerAvatar
{
    public DefPlayerAvatar core;
    public DefAvatar avatar;

    public PlayerAvatar(DefPlayerAvatar raw)
    {
        this.core = raw;
        FetchAvatar();
    }
    public PlayerAvatar(int avatar_id)
    {
        core = new DefPlayerAvatar() { avatar_id = avatar_id, level = 1, experience = 0 };
        FetchAvatar();
    }

    private void FetchAvatar()
    {
        avatar = Client.DB.avatar.Find(x => x.id == core.avatar_id);
    }

    /// <summary>
    /// Copies only level and experience, keeping the existing ids and avatar definition.
    /// </summary>
    public void ApplyFromRaw(DefPlayerAvatar raw)
    {
        core.level = raw.level;
        core.experience = raw.experience;
    }

    /// <summary>
    /// Adds to experience without changing level.
    /// </summary>
    public void AddXP(int amount)
    {
        core.experience += amount;
    }
}
