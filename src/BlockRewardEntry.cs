/*
 * Shows the reward list of one quest entry and reports which reward the player clicks. SetRewards
 * rebuilds one icon per reward in list order, and AddReward fills each icon by reward type and
 * wires its click. Clicks go to the callback stored by SetOnClickReward. That callback is read at
 * click time, so it can be set before or after the rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BlockRewardEntry : MonoBehaviour {
    [SerializeField] GameObject goList;
    [SerializeField] GameObject goTextPick;
    [SerializeField] Image bgImage;
    Action<DefQuestReward> onClickReward;

    /// <summary>
    /// The pick-one look (background plus pick text) only shows when pickOne is requested and there
    /// is more than one reward. A single reward is never shown as a choice.
    /// </summary>
    public void SetRewards(System.Collections.Generic.List<DefQuestReward> list, bool pickOne) {
        goList.Empty();
        foreach (DefQuestReward reward in list) {
            AddReward(reward);
        }

        if (list.Count == 1) {
            pickOne = false;
        }

        bgImage.enabled = pickOne;
        goTextPick.SetActive(pickOne);
    }

    public void SetOnClickReward(Action<DefQuestReward> callback) {
        onClickReward = callback;
    }

    /// <summary>
    /// The icon is stored back on the reward so other code can reach it later. A reward type
    /// outside the three cases keeps a bare icon. AVATAR rewards show their qty as an XP label, for
    /// example 150 becomes "150 XP".
    /// </summary>
    private void AddReward(DefQuestReward reward) {
        ItemIcon icon = UIX.Add("Prefabs/UI/QuestLog/RewardItemIcon", true, goList).GetComponent<ItemIcon>();

        switch (reward.reward_type) {
            case QuestRewardType.ITEM: {
                Item item = new Item(Client.DB.item.Find(x => x.id == reward.reference_id));
                icon.SetItem(item, true);
                icon.SetQty(reward.qty);
                break;
            }
            case QuestRewardType.GOLD: {
                icon.SetGold(reward.qty);
                break;
            }
            case QuestRewardType.AVATAR: {
                DefAvatar av = Client.DB.avatar.Find(x => x.id == reward.reference_id);
                icon.SetAvatar(av);
                icon.SetQty(reward.qty.ToString() + " XP");
                break;
            }
        }

        reward.itemIcon = icon;
        icon.clickPointer.SetOnClick(() => {
            onClickReward?.Invoke(reward);
        });
    }
}
