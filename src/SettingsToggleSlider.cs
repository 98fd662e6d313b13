/*
 * Slider bound to one IntSetting. Start loads the value, puts it on the slider and only then
 * listens for changes. Each slider move rounds, stores and displays the value with the suffix.
 * Subclasses override the initial value and the change handler to use another store.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

public class SettingsToggleSlider : StereoBehaviour
{
    [SerializeField] IntSetting intsetting;
    [SerializeField] ToggleButton toggle;
    [SerializeField] Slider slider;
    [SerializeField] TextMeshProUGUI txtValue;
    [SerializeField] string suffix = "%";

    protected int value = 200;

    public override string GetLogKey()
    {
        return "SettingsToggleSlider";
    }

    void Start()
    {
        value = GetInitialValue();
        // The slider is set before the listener is added, so this initial assignment does not
        // write the setting back.
        slider.value = value;
        slider.onValueChanged.AddListener(OnSliderChanged);
    }

    protected virtual int GetInitialValue()
    {
        // Without a setting the base class has no value source and throws, so such a slider needs
        // a subclass override.
        if (intsetting != IntSetting.NONE)
            return SettingsController.GetSetting(intsetting);
        else
            throw new NotImplementedException();
    }

    protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
    {
        txtValue.text = $"{value}{suffix}";
    }

    protected virtual void OnClickEnabled(bool flag)
    {
        
    }

    protected virtual void OnSliderChanged(float newvalue)
    {
        if (intsetting != IntSetting.NONE)
        {
            // A slider value of 59.7 rounds to 60 and shows "60%" with the default suffix.
            value = Mathf.RoundToInt(newvalue);
            SettingsController.SetSetting(intsetting, value);
            txtValue.text = $"{value}{suffix}";
            RequestRefresh();
        }
        else
            throw new NotImplementedException();
            
    }
}
