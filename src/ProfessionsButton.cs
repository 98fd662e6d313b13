using UnityEngine;

/// <summary>
/// Panel bar button for the professions window, visible only while that panel is unlocked.
/// </summary>
public class ProfessionsButton : PanelBarButton
{
    public override void Awake() {
        panel = CanvasController.Professions();
        base.Awake();
    }

    public override void TryDisplay() {
        bool flag = PanelsBarController.IsUnlocked(PanelBarKey.PROFESSIONS);
        gameObject.SetActive(flag);
    }
}
