/*
 * Declares the quest reward table. Each row carries runtime pItem and itemIcon slots, and InABlock
 * is true for any non-zero block.
 */
using System;
using UnityEngine;

public class DBQuestReward : DBGeneric<DefQuestReward>
{

}

[Serializable]
public class DefQuestReward : DefGeneric
{
    public int id;
    public int quest_id;
    public int qty;
    public QuestRewardType reward_type;
    public int block;
    public int reference_id;

    
    public PlayerItem pItem;
    public ItemIcon itemIcon;

    public bool InABlock
    {
        get
        {
            return block != 0;
        }
    }
}
