/*
 * Groups the RadioButtonPart children into one choice stored in an IntSetting. Start collects the
 * parts and wires each click to store that part's value and re-check the group. It then checks the
 * part that matches the stored value.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RadioButtonBlock : StereoBehaviour
{
    [SerializeField] public IntSetting setting;

    public override string GetLogKey()
    {
        return "RadioButtonBlock";
    }

    List<RadioButtonPart> parts = new List<RadioButtonPart>();

    void Start()
    {
        // GetComponentsInChildren without includeInactive returns only active parts.
        parts = gameObject.GetComponentsInChildren<RadioButtonPart>().ToList();
        parts.ForEach(SetupPart);

        int val = SettingsController.GetSetting(setting);
        UpdateChecked(val);
        RequestRefresh();
    }

    void SetupPart(RadioButtonPart part)
    {
        // The group is re-checked even when the setting is NONE and SetSetting ignores the write.
        part.SetOnClick(() => {
            SettingsController.SetSetting(setting, part.radiovalue);
            UpdateChecked(part.radiovalue);
        });
    }

    void UpdateChecked(int value)
    {
        parts.ForEach((part) => {
            part.SetChecked(value);
        });
    }

    protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
    {
        
    }
}
