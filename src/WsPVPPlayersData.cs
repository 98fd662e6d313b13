/*
 * A reply with a list of DBPlayer entries and an int named qnow.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsPVPPlayersData : WsGenericData
{
    public List<DBPlayer> players;
    public int qnow;
}
