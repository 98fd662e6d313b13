/*
 * Reward choice window for turning in a quest to an NPC. Rewards in a block are alternatives.
 * Clicking one makes it that block's pick, replacing any earlier choice, and reapplies the picks
 * to the display. Complete sends the turn-in with the picks only when every block has one. Closing
 * or cancelling clears the quest and also closes the NPC talk window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewardPickerController : ImprovedMonoBehavior, IClosableWindow {
  GameObject IClosableWindow.gameObject => this.gameObject;

  [SerializeField] TextMeshProUGUI txtTitle;
  [SerializeField] GameObject goRewards;
  [SerializeField] Button btnComplete;
  [SerializeField] Button btnCancel;
  [SerializeField] Button btnClose;
  PlayerQuest pQuest;
  int npc_id;

  /// <summary>
  /// Maps a reward block to the chosen reward id, one pick per block.
  /// </summary>
  private Dictionary<int, int> picks = new Dictionary<int, int>();

  void Awake() {
    this.btnComplete.onClick.AddListener(this.OnClickComplete);
    this.btnCancel.onClick.AddListener(this.OnClickCancel);
    this.btnClose.onClick.AddListener(this.OnClickCancel);
  }

  public void OpenWindow() {
    this.transform.MoveToFront();
    this.gameObject.ForceShowNormal();
    UIX.EnableCommands();
    UIX.AddWindowStack(this);
  }

  public bool CloseWindow() {
    this.gameObject.TryHide();
    UIX.DisableCommands();
    this.pQuest = null;
    CanvasController.NPCTalk().CloseWindow();
    return UIX.RemoveWindowStack(this);
  }

  public void SetPlayerQuest(PlayerQuest pQuest, int npc_id) {
    this.pQuest = pQuest;
    this.npc_id = npc_id;
    // Cleared before display, so a previous quest's choices do not carry over.
    this.picks.Clear();

    pQuest.SetTitleTo(this.txtTitle);
    pQuest.SetRewardsTo(this.goRewards, this.OnClickReward);
    pQuest.ApplyPicks(this.picks);
    this.OpenWindow();
    this.RequestTranslate();
  }

  private void OnClickReward(DefQuestReward reward) {
    // Rewards outside any block are not choices, and clicking them changes nothing.
    if (!reward.InABlock) return;
    int block = reward.block;
    this.picks[block] = reward.id;
    this.pQuest.ApplyPicks(this.picks);
  }

  private void OnClickComplete() {
    // If any block has no pick, the click does nothing. For example, with rewards in blocks 1 and
    // 2 and only block 1 picked, nothing is sent.
    bool all = true;

    this.pQuest.rewards.ForEach(reward => {
      if (!reward.InABlock) return;
      int block = reward.block;
      if (!this.picks.ContainsKey(block)) all = false;
    });

    if (!all) return;

    MyPlayer.Get().TurnQuest(this.pQuest.quest.id, this.npc_id, picks);
  }

  private void OnClickCancel() {
    this.CloseWindow();
  }
}
