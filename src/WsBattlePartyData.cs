/*
 * Lists the battle's players, each as a DBPlayer core with a status string, without the reply
 * status fields.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsBattlePartyData
{
    public List<BattlePlayer> players;

    [Serializable]
    public class BattlePlayer
    {
        public DBPlayer core;
        public string status;
    }
}
