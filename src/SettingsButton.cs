/*
 * Panel bar button for the settings window. The panel is assigned before base Awake runs, and
 * TryDisplay always shows the button.
 */
using UnityEngine.UI;
using UnityEngine;

public class SettingsButton : PanelBarButton
{
    public override void Awake()
    {
        this.panel = CanvasController.Settings();
        base.Awake();
    }

    public override void TryDisplay()
    {
        gameObject.SetActive(true);
    }
}
