/*
 * Quest log window. Its list is rebuilt when the player's quests change and each time the window
 * opens. The list shows the running quests sorted by level, then id, with one QuestLogItem each.
 * Clicking an item calls OpenQuest, which records the quest and fills QuestDetails. Every rebuild
 * closes that detail panel and clears the record.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestLogController : ImprovedMonoBehavior, IClosableWindow {
  GameObject IClosableWindow.gameObject => this.gameObject;

  [SerializeField] GameObject goListQuests;
  [SerializeField] GameObject goLogEmpty;
  [SerializeField] Button btnBack;
  [SerializeField] QuestDetails questDetails;

  private List<PlayerQuest> pQuests = new List<PlayerQuest>();
  private PlayerQuest openQuest;

  void Awake() {
    this.btnBack.onClick.AddListener(() => {
      this.CloseWindow();
    });

    // Subscribed once in Awake, so quest changes rebuild the list even while the window is hidden.
    MyPlayer.Get().quests.OnSet((curr, prev) => {
      this.UpdateList();
    });
  }

  public override void OnEnable() {
    base.OnEnable();
  }

  public void OpenWindow() {
    this.transform.MoveToFront();
    this.gameObject.ForceShowNormal();
    UIX.EnableCommands();
    UIX.AddWindowStack(this, true);
    this.UpdateList();
    
    // The tutorial trigger fires only when at least one quest is listed.
    if (this.pQuests.Count > 0) {
      TutorialController.Trigger(TutxTrigger.OPEN_QUESTLOG);
    }
  }

  public bool CloseWindow() {
    this.gameObject.TryHide();
    UIX.DisableCommands();
    return UIX.RemoveWindowStack(this, true);
  }

  public static void RequestClose() {
    QuestLogController qCtrl = CanvasController.QuestLog();

    if (qCtrl != null && qCtrl.gameObject.activeSelf) {
      qCtrl.CloseWindow();
    }
  }

  private void UpdateList() {
    // If clearing the list throws, the rebuild stops and the sorted list, empty message and detail
    // panel stay as they were.
    try {
      this.goListQuests.transform.Empty();
    }
    catch (System.Exception) {
      return;
    }
    
    MyPlayer player = MyPlayer.Get();
    this.pQuests = player.RunningQuests();

    // Sorts by ascending level, then ascending id. For example, (level 5, id 9), (level 3, id 12)
    // and (level 3, id 4) sort as id 4, id 12, id 9.
    this.pQuests.Sort((a, b) => {
      int lva = a.quest.level;
      int lvb = b.quest.level;

      if (lva != lvb) {
        return lva >= lvb ? 1 : -1;
      }

      if (a.core.id == b.core.id) {
        return 0;
      }

      return a.core.id >= b.core.id ? 1 : -1;
    });

    this.pQuests.ForEach(this.ShowQuest);

    // If no quests remain while a detail was open, the whole log closes; otherwise the empty-log
    // message is shown.
    if (this.pQuests.Count == 0) {
      if (this.openQuest != null) {
        this.CloseWindow();
      } else {
        goLogEmpty.ForceShowFast();
      }
    } else {
      goLogEmpty.TryHide();
    }

    this.questDetails.CloseWindow();
    this.openQuest = null;
  }

  private void ShowQuest(PlayerQuest pQuest) {
    UIX.Add(
      "Prefabs/UI/QuestLog/QuestLogItem",
      true,
      this.goListQuests
    ).GetComponent<QuestLogItem>().SetPlayerQuest(pQuest);
  }

  public void OpenQuest(PlayerQuest pQuest) {
    this.openQuest = pQuest;
    this.questDetails.SetQuest(pQuest);
  }
}
