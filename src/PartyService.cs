using System.Collections.Generic;

public class WsMapPartyData
{
    public int leader_id;
    public List<PackPartyPlayer> players;
}

/// <summary>
/// One party member. core.id is what the leave and kick checks compare against.
/// </summary>
public class PackPartyPlayer
{
	public DBPlayer core;
	public string status;
	public Player.FlagsData flags;
}
