/*
 * Serializable progress of a dungeon instance: the instance (dungeon id and expiry), its owner,
 * done and total counts, an avatar flag and player ids. The dungeon definition is looked up
 * lazily.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class InstanceProgress
{
    public DefInstance core;
    public DefDungeonOwner owner;
    public bool avatar;
    public int qty_done;
    public int qty_all;
    public List<int> playersIds;

    private DefDungeon _dungeon;
    public DefDungeon dungeon
    {
        get
        {
            // Needs core to be set before the first read. A null result is not cached, so the
            // search runs again next time.
            if (_dungeon == null)
            {
                _dungeon = Client.DB.dungeon.Find(x => x.id == core.dungeon_id);
            }
            return _dungeon;
        }
    }
}

[Serializable]
public class DefInstance
{
    public int id;
    public int dungeon_id;
    public DateTime expires_at;
}

[Serializable]
public class DefDungeonOwner
{
    public int id;
    public string charname;
}
