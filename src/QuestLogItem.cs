/*
 * One row in the quest log. SetPlayerQuest fills the title, type label, location and a done/total
 * count with a slider. Clicking the row asks the quest log to open this quest's details.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestLogItem : MonoBehaviour {
  [SerializeField] TextMeshProUGUI txtTitle;
  [SerializeField] TextMeshProUGUI txtType;
  [SerializeField] TextMeshProUGUI txtDescription;
  [SerializeField] TextMeshProUGUI txtProgress;
  [SerializeField] ClickPointer pointer;
  [SerializeField] Slider slider;

  private PlayerQuest pQuest;

  void Awake() {
    this.pointer.SetOnClick(this.OnClick);
  }

  public void SetPlayerQuest(PlayerQuest pQuest) {
    this.pQuest = pQuest;

    pQuest.SetTitleTo(this.txtTitle);

    string type = pQuest.quest.quest_type.ToString().ToLower();
    string repeat = pQuest.quest.repeat_interval.ToString().ToLower();
    // The key is "$quest_type_" plus the lowercased type. A REPEAT quest also gets "_" plus its
    // lowercased repeat interval.
    string typeKey = "$quest_type_" + type;

    if (pQuest.quest.quest_type == QuestType.REPEAT) {
      typeKey += "_" + repeat;
    }

    this.txtType.text = typeKey.Translate();

    // A non-zero dungeon id shows the dungeon's name from the client database. Otherwise the map
    // name is shown.
    if (pQuest.map.dungeon_id != 0) {
      DefDungeon dungeon = Client.DB.dungeon.Find(x => x.id == pQuest.map.dungeon_id);
      this.txtDescription.text = "[$quest_dungeon]".Translate() + " " + dungeon.name;
    } else {
      this.txtDescription.text = pQuest.map.name;
    }

    int done = 0;
    int total = 0;

    // DELIVER goals add to the total but never to done, and each goal's progress is capped at its
    // quantity. For example, a goal of 10 with 12 recorded plus a DELIVER goal of 3 gives 10 / 13.
    pQuest.goals.ForEach(g => {
      total += g.qty;
      if (g.goal_type == QuestGoalType.DELIVER) return;

      DefPlayerQuestProgress progress = pQuest.progress.Find(x => x.quest_goal_id == g.id);
      if (progress != null) {
        done += Mathf.Min(progress.qty, g.qty);
      }
    });

    this.txtProgress.text = $"{done} / {total}";
    // Slider fraction of done over total, so 10 / 13 gives about 0.77.
    this.slider.value = done * 1.0f / total;
  }


  private void OnClick() {
    CanvasController.QuestLog().OpenQuest(this.pQuest);
  }
}
