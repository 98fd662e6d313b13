/*
 * Detail window for one running quest. SetQuest rebuilds one line per goal, highlights completed
 * goals, fills the title, level, flavour text and rewards, then opens the window on the window
 * stack and requests translation. Abandon asks for a danger-style confirmation that names the
 * quest and, if the player accepts, tells MyPlayer to abandon it. Close hides the window and
 * removes it from the stack.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class QuestDetails : ImprovedMonoBehavior, IClosableWindow {
  GameObject IClosableWindow.gameObject => this.gameObject;

  [SerializeField] TextMeshProUGUI txtTitle;
  [SerializeField] TextMeshProUGUI txtLevel;
  [SerializeField] TextMeshProUGUI txtFlavor;
  [SerializeField] TextMeshProUGUI txtGoals;
  [SerializeField] GameObject goGoals;
  [SerializeField] GameObject goRewards;
  [SerializeField] ClickPointer btnClose;
  [SerializeField] Button btnAbandon;

  PlayerQuest pQuest;

  void Awake() {
    this.btnAbandon.onClick.AddListener(() => {
      this.ClickAbandon();
    });
    this.btnClose.SetOnClick(() => {
      this.CloseWindow();
    });
  }

  public void OpenWindow() {
    this.gameObject.ForceShowNormal();
    UIX.AddWindowStack(this);
  }

  public bool CloseWindow() {
    this.gameObject.TryHide();
    return UIX.RemoveWindowStack(this);
  }

  public void SetQuest(PlayerQuest pQuest) {
    this.pQuest = pQuest;

    // Old goal lines are removed first, so lines from the previously shown quest do not remain.
    this.goGoals.transform.Empty();

    pQuest.goals.ForEach(g => {
      // Progress is null when no entry matches the goal's id, and it is passed as-is to
      // GetDescription and IsComplete.
      DefPlayerQuestProgress progress = pQuest.progress.Find(x => x.quest_goal_id == g.id);

      TextMeshProUGUI txtGoal = UIX.Add(
        "Prefabs/UI/QuestLog/TxtGoal",
        true,
        this.goGoals
      ).GetComponent<TextMeshProUGUI>();

      txtGoal.text = "- " + g.GetDescription(progress);

      // Completed goals get the bright positive colour. Others keep the prefab's default colour.
      if (g.IsComplete(progress)) {
        txtGoal.color = UIX.colorPositiveBright;
      }
    });

    pQuest.SetTitleTo(this.txtTitle);

    this.txtLevel.text = pQuest.GetLevel();

    pQuest.SetDescriptionTo(this.txtFlavor);

    pQuest.SetRewardsTo(this.goRewards);

    this.OpenWindow();
    this.RequestTranslate();
  }

  private async void ClickAbandon() {
    bool answer = await ModalController.Get().WaitConfirm(
      "$abandon_quest_title",
      "$abandon_quest_description@" + this.pQuest.quest.name,
      "$abandon_quest",
      null,
      ConfirmMode.DANGER,
      UISoundCode.CLICK_ACTION
    );

    if (answer) {
      MyPlayer.Get().AbandonQuest(this.pQuest);
    }
  }
}
