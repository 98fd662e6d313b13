/*
 * Base for the settings pages, which SettingsController shows or hides through SetSelected.
 */
using UnityEngine;

public class SettingsContent : ImprovedMonoBehavior
{
    [SerializeField] public SettingsSectionCode code;

    protected virtual void OnDisplay()
    {
    }

    protected virtual void OnHide()
    {
    }

    public void SetSelected(bool flag)
    {
        // The page is activated before OnDisplay runs, so subclasses update an active object.
        gameObject.SetActive(flag);
        if (flag)
            OnDisplay();
        else
            OnHide();
    }
}
