using System;
using System.Collections.Generic;

/// <summary>
/// Reply to turning in or abandoning a quest.
/// </summary>
[Serializable]
public class WsAfterQuest : WsGenericData
{
    public List<PlayerThingAmount> addedItems;
    public List<PlayerThingAmount> removedItems;
    public bool completed;
    public int player_quest_id;
}
