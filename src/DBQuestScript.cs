/*
 * Declares the quest script table, whose rows tie a quest and an NPC to script lines held in
 * Portuguese and English lists passed together to GameData.LG.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DBQuestScript : DBGeneric<DefQuestScript>
{

}

[Serializable]
public class DefQuestScript : DefGeneric
{
    public int id;
    public int quest_id;
    public int npc_id;
    
    public List<string> script_ptbr;
    public List<string> script_enus;
    public List<string> script
    {
        get
        {
            return GameData.LG(script_ptbr, script_enus);
        }
    }
}
