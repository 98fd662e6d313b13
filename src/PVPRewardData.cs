using System;

/// <summary>
/// The player's PVP standing before the battle and the fame the battle added (or took).
/// </summary>
[Serializable]
public class PVPRewardData
{
    public DBPlayer core;
    public int added;
}
