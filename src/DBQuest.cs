/*
 * Defines a quest row with paired Portuguese and English text fields, each exposed through a
 * property that passes both to GameData.LG. repeatable and color follow from quest_type, and goals
 * are the quest_goal rows carrying this quest's id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DBQuest : DBGeneric<DefQuest>
{
}

[Serializable]
public class DefQuest : DefGeneric
{
    public int id;
    public int reqlevel;
    public int level;
    public int start_npc_id;
    public int end_npc_id;
    public int main_map_id;
    public QuestType quest_type;

    public string name_ptbr;
    public string name_enus;
    public string name
    {
        get
        {
            return GameData.LG(name_ptbr, name_enus);
        }
    }

    public string description_ptbr;
    public string description_enus;
    public string description
    {
        get
        {
            return GameData.LG(description_ptbr, description_enus);
        }
    }

    public List<string> script_ptbr;
    public List<string> script_enus;
    public List<string> script
    {
        get
        {
            return GameData.LG(script_ptbr, script_enus);
        }
    }

    public QuestRepeatInterval repeat_interval;

    public bool repeatable
    {
        get
        {
            return quest_type == QuestType.REPEAT;
        }
    }

    /// <summary>
    /// Only QuestType.REPEAT gets the repeatable color; every other type uses the enabled quest
    /// color.
    /// </summary>
    public Color color
    {
        get
        {
            if (!repeatable)
            {
                return UIX.colorQuestEnabled;
            }
            else
            {
                return UIX.colorRepeatableQuest;
            }
        }
    }

    List<DefQuestGoal> _goals = null;
    public List<DefQuestGoal> goals
    {
        get
        {
            // FindAll returns a list even with no matches, so the result is cached after the first
            // read and later changes to Client.DB.quest_goal are not seen. goalless reads this
            // same list.
            if (_goals == null)
            {
                _goals = Client.DB.quest_goal.FindAll(x => x.quest_id == id);
            }
            return _goals;
        }
    }
    public bool goalless
    {
        get
        {
            return goals.Count == 0;
        }
    }
}
