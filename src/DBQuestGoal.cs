/*
 * Defines a quest goal row and turns it into display text or a completion check against a player's
 * progress record. A null progress record counts as zero.
 */
using System;
using UnityEngine;

public class DBQuestGoal : DBGeneric<DefQuestGoal>
{

}

[Serializable]
public class DefQuestGoal : DefGeneric
{
    public int id;
    public int quest_id;
    public int qty;
    public bool fake;
    public int reference_id;
    public int map_id;
    public int npc_id;
    public string reference_txt;
    
    public string name_ptbr;
    public string name_enus;
    public string name
    {
        get
        {
            return GameData.LG(name_ptbr, name_enus);
        }
    }
    public QuestGoalType goal_type;

    public string GetDescription(DefPlayerQuestProgress progress)
    {
        // A non-empty name overrides all generated text. The null test matters because NullStrings
        // turns empty strings into null at load.
        if (name != null && name != "")
        {
            return name;
        }
        int goalQty = qty;
        // Progress is capped at the goal: qty 5 with progress 7 shows [5/5]. A goal of qty 1 shows
        // no counter at all.
        int progQty = Mathf.Min(progress == null ? 0 : progress.qty, goalQty);
        string counter = goalQty > 1 ? string.Format("[{0}/{1}]", progQty, goalQty) : "";
        if (goal_type == QuestGoalType.KILL)
        {
            DefJob job = Client.DB.job.Find(x => x.id == reference_id);
            return "$quest_kill [" + job?.name + "] " + counter;
        }
        else if (goal_type == QuestGoalType.ITEM)
        {
            DefItem item = Client.DB.item.Find(x => x.id == reference_id);
            return "$quest_gather [" + item?.name + "] " + counter;
        }
        else if (goal_type == QuestGoalType.DELIVER)
        {
            DefItem item = Client.DB.item.Find(x => x.id == reference_id);
            string desc = "$quest_deliver [" + item.name + "]";
            DefMap map = Client.DB.map.Find(x => x.id == map_id);
            if (map != null)
            {
                desc += " $quest_at [" + map.name + "]";
            }
            return desc;
        }
        else if (goal_type == QuestGoalType.VAR)
        {
            return "$quest_" + reference_txt;
        }
        else
        {
            // Unhandled goal types fall back to a raw line with counter, type, reference id and
            // text.
            return string.Format("[{0}/{1}] {2} {3}{4}", progQty, goalQty, goal_type, reference_id, reference_txt);
        }
    }
    public bool IsComplete(DefPlayerQuestProgress progress)
    {
        // DELIVER goals never report complete here, whatever the progress. Other types complete
        // once progress reaches qty, for example 3 of 3.
        if (goal_type == QuestGoalType.DELIVER)
        {
            return false;
        }
        return (progress == null ? 0 : progress.qty) >= qty;
    }
}
