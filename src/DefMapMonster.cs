using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A monster group standing on the map. spawn is only set for groups that come from a named
/// spawn.
/// </summary>
[Serializable]
public class DefMapMonster
{
    public string id;
    public int job_id;
    public Vector3Int cell;
    public List<DefMapMonsterUnit> unit_list = new List<DefMapMonsterUnit>();
    public DungeonSpawn spawn;
}
