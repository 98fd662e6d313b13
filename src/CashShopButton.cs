/*
 * Binds this panel bar button to the cash shop panel and shows it only when the CASHSHOP key is
 * unlocked.
 */
using UnityEngine;

public class CashShopButton : PanelBarButton
{
    public override void Awake()
    {
        // The panel is assigned before base.Awake runs, so the base setup sees it.
        panel = CanvasController.CashShop();
        base.Awake();
    }

    public override void TryDisplay()
    {
        bool unlocked = PanelsBarController.IsUnlocked(PanelBarKey.CASHSHOP);
        gameObject.SetActive(unlocked);
    }
}
