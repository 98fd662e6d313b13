/*
 * Serializable record of an avatar a player owns, with its level and experience.
 */
using System;

[Serializable]
public class DefPlayerAvatar
{
    public int id;
    public int avatar_id;
    public int level;
    public int experience;
}
