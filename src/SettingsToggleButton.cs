/*
 * Binds the ToggleButton on this object, through reflection, to the static bool property of
 * SettingsController named by settingsCode.
 */
using UnityEngine;

public class SettingsToggleButton : ImprovedMonoBehavior
{
    [SerializeField] public string settingsCode;

    void Awake()
    {
        var toggle = gameObject.GetComponent<ToggleButton>();
        toggle.selected.OnChange((flag, old) => {
            SettingsController.SetValue(settingsCode, flag);
        });
        // The initial state is set after the change handler is registered.
        toggle.SetChecked(SettingsController.GetValue(settingsCode));
    }
}
