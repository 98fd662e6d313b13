/*
 * Tab in the settings menu. A click asks the settings window to open this tab's code, and the
 * window calls SetSelected back. SetSelected picks the selected or faded color and the marker
 * state that the next refresh applies.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SettingsSection : StereoBehaviour
{
    [SerializeField] public SettingsSectionCode code;
    [SerializeField] TextMeshProUGUI txtLabel;
    [SerializeField] Image imgIcon;
    [SerializeField] GameObject goSelected;
    [SerializeField] public ClickPointer pointer;

    /// <summary>
    /// Starts faded until the window selects a section.
    /// </summary>
    Color color = UIX.colorMenuFaded;
    bool isSelected;

    public override string GetLogKey()
    {
        return "SettingsSection";
    }

    void Awake()
    {
        pointer.SetOnClick(OnSectionClick);
    }

    public void SetSelected(bool flag)
    {
        color = (flag) ? UIX.colorMenuSelected : UIX.colorMenuFaded;
        isSelected = flag;
        RequestRefresh();
    }

    protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
    {
        txtLabel.color = color;
        imgIcon.color = color;
        goSelected.SetActive(isSelected);
    }

    void OnSectionClick()
    {
        UnityEngine.Debug.Log($"OnSectionClick(): {code}");
        CanvasController.Settings().OpenSection(code);
    }
}
