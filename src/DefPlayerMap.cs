/*
 * Serializable record of a map a player has, with a fast_travel flag.
 */
using System;

[Serializable]
public class DefPlayerMap
{
    public int id;
    public int player_id;
    public int map_id;
    public bool fast_travel;
}
