/*
 * Bar button bound to the inventory panel before base setup, and visible only once the items panel
 * is unlocked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyInventoryButton : PanelBarButton
{
    public override void Awake()
    {
        panel = CanvasController.Inventory();
        base.Awake();
    }

    public override void TryDisplay()
    {
        bool unlocked = PanelsBarController.IsUnlocked(PanelBarKey.ITEMS);
        gameObject.SetActive(unlocked);
    }
}
