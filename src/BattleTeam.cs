using System;

/// <summary>
/// Every unit carries its own copy, so teams compare by id.
/// </summary>
[Serializable]
public class BattleTeam
{
    public int id;

    public static bool operator ==(BattleTeam a, BattleTeam b)
    {
        if (a is null || b is null) return a is null && b is null;
        return a.id == b.id;
    }

    public static bool operator !=(BattleTeam a, BattleTeam b)
    {
        return !(a == b);
    }
}
