/*
 * Quest log bar button that binds its panel before base Awake runs and shows itself only when the
 * quest log is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestLogButton : PanelBarButton {

  public override void Awake() {
    this.panel = CanvasController.QuestLog();
    base.Awake();
  }

  public override void TryDisplay() {
    bool visible = PanelsBarController.IsUnlocked(PanelBarKey.QUESTLOG);

    this.gameObject.SetActive(visible);
  }
}
