/*
 * A reply with a player quest and its granted items, plus WsFallbackData's fields.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsAddQuestData : WsFallbackData
{
    public PackPlayerQuest data;
    public List<PlayerThingAmount> grants;
}
