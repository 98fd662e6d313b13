/*
 * Builds a client view of a player's quest from a PackPlayerQuest. The quest definition, goals,
 * rewards and main map are looked up in Client.DB by quest id, while progress comes from the pack.
 * It announces progress changes in chat, fills UI text and reward blocks, fades rewards that are
 * not picked, and decides whether all goals are met. SetRewardsTo stores the container and click
 * handler that the private block builders use, so it must run before them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PlayerQuest
{
    public DefPlayerQuest core;
    public DefQuest quest;
    public List<DefPlayerQuestProgress> progress;
    public List<DefQuestGoal> goals;
    public List<DefQuestReward> rewards;
    public DefMap map;
    private GameObject goRewards;
    private Action<DefQuestReward> onClickReward;

    /// <summary>
    /// The map lookup reads quest.main_map_id, so the quest must be found first.
    /// </summary>
    public PlayerQuest(PackPlayerQuest raw)
    {
        this.core = raw.core;
        this.progress = raw.progress;
        this.quest = Client.DB.quest.Find(x => x.id == core.quest_id);
        this.goals = Client.DB.quest_goal.FindAll(x => x.quest_id == core.quest_id);
        this.rewards = Client.DB.quest_reward.FindAll(x => x.quest_id == core.quest_id);
        this.map = Client.DB.map.Find(x => x.id == quest.main_map_id);
    }
    /// <summary>
    /// A notice is shown for each goal that is new or whose qty changed, but never for a qty of 0.
    /// The incoming list then replaces the old one, so goals missing from raw are dropped. A null
    /// progress list counts every entry as new.
    /// </summary>
    public void SetProgress(List<DefPlayerQuestProgress> raw)
    {
        raw.ForEach(newProgress =>
        {
            var oldProgress = this.progress?.Find(p => newProgress.quest_goal_id == p.quest_goal_id);
            if (oldProgress == null || oldProgress.qty != newProgress.qty)
            {
                if (newProgress.qty != 0)
                {
                    var goal = this.goals.Find(g => g.id == newProgress.quest_goal_id);
                    ChatController.ShowQuestProgress(this.quest, goal, newProgress);
                }
            }
        });
        progress = raw;
    }

    public string GetLevel()
    {
        return $"Lvl {this.quest.level}";
    }

    public DefPlayerQuestProgress GetProgress(int goal_id)
    {
        return this.progress.Find(p => p.quest_goal_id == goal_id);
    }
    public void SetTitleTo(TextMeshProUGUI txtTitle)
    {
        txtTitle.text = $"[{quest.level}] {quest.name}";
    }
    public void SetDescriptionTo(TextMeshProUGUI txtDescription)
    {
        txtDescription.text = quest.description;
    }
    /// <summary>
    /// Clears the container, then adds one entry for each block number 1 to 10 that has rewards, in
    /// that order. A last entry holds rewards outside any block and is added even when there are
    /// none.
    /// </summary>
    public void SetRewardsTo(GameObject go, Action<DefQuestReward> onClick = null)
    {
        this.goRewards = go;
        this.goRewards.transform.Empty();
        this.onClickReward = onClick;
        //Add block of rewards
        for (int block = 1; block <= 10; block++)
        {
            if (rewards.Exists(r => r.block == block))
            {
                AddRewardsByBlock(block);
            }
        }
        AddUnblockedRewards();
    }
    /// <summary>
    /// picks maps a block number to the chosen reward id. Rewards without an icon are skipped.
    /// </summary>
    public void ApplyPicks(Dictionary<int, int> picks)
    {
        this.rewards.ForEach(reward =>
        {
            if (reward.itemIcon == null) return;
            bool isPicked = IsPicked(reward, picks);
            reward.itemIcon.SetFaded(!isPicked);
        });
    }
    /// <summary>
    /// A reward outside a block always counts as picked; one in a block counts only if that block's
    /// pick is its id. Example: picks {2: 15} keeps reward 15 in block 2 unfaded and fades the rest
    /// of block 2 and every block without a pick.
    /// </summary>
    public bool IsPicked(DefQuestReward reward, Dictionary<int, int> picks)
    {
        if (!reward.InABlock) return true;
        var block = reward.block;
        return picks.ContainsKey(block) && picks[block] == reward.id;
    }

    private BlockRewardEntry CreateBlock()
    {
        return UIX.Add("Prefabs/UI/QuestLog/BlockRewardEntry", goRewards)
            .GetComponent<BlockRewardEntry>();
    }

    private void AddRewardsByBlock(int block)
    {
        var entry = CreateBlock();
        entry.SetRewards(rewards.FindAll(r => r.block == block), true);
        entry.SetOnClickReward(onClickReward);
    }

    private void AddUnblockedRewards()
    {
        var entry = CreateBlock();
        entry.SetRewards(rewards.FindAll(r => !r.InABlock), false);
        entry.SetOnClickReward(this.onClickReward);
    }

    /// <summary>
    /// Ready means not yet completed and every non-fake goal has a progress entry with qty at least
    /// the goal's qty. A goal with no progress entry keeps the quest from being ready, and a quest
    /// with no real goals is ready.
    /// </summary>
    public bool IsReady()
    {
        if (IsDone()) return false;
        return !goals.Exists(g =>
        {
            if (g.fake) return false;
            var goalProgress = GetProgress(g.id);
            return goalProgress == null || goalProgress.qty < g.qty;
        });
    }

    public bool IsDone() => this.core.completed;
}

/// <summary>
/// Serializable bundle of a player quest record with its goal progress, as listed in RawPlayer.
/// </summary>
[Serializable]
public class PackPlayerQuest
{
    public DefPlayerQuest core;
    public List<DefPlayerQuestProgress> progress;
}

[Serializable]
public class DefPlayerQuest
{

    public int id;
    public int player_id;
    public int quest_id;
    public bool completed;
}

[Serializable]
public class DefPlayerQuestProgress
{
    public int id;
    public int player_quest_id;
    public int quest_goal_id;
    public int qty;
}
