/*
 * Serializable named spawn, with a recent flag, that map monster groups reference.
 */
using System;

[Serializable]
public class DungeonSpawn
{
    public string name;
    public bool recent;
}
