/*
 * Declares the quest_chain table, whose rows pair quest_id with before_id.
 */
using System;
using UnityEngine;

public class DBQuestChain : DBGeneric<DefQuestChain>
{
}

[Serializable]
public class DefQuestChain : DefGeneric
{
    public int id;
    public int quest_id;
    public int before_id;
}
