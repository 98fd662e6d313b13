/*
 * One row of the purchase history. SetEntry stores a player outfit and refreshes at once, and
 * OnRefreshRequested fills the name, purchase date, token price and outfit images from it.
 * RefreshPosition only requests another refresh, which redraws the same fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseEntry : StereoBehaviour
{
    [SerializeField] Image img1;
    [SerializeField] Image img1Front;
    [SerializeField] Image img1Back;
    [SerializeField] Image img2;
    [SerializeField] Image imgIconPrice;
    [SerializeField] TMPro.TextMeshProUGUI txtEntry;
    [SerializeField] TMPro.TextMeshProUGUI txtDate;
    [SerializeField] TMPro.TextMeshProUGUI txtPrice;

    PlayerOutfit pOutfit;

    public override string GetLogKey()
    {
        return "PurchaseEntry";
    }

    void Start()
    {

    }

    public void SetEntry(PlayerOutfit value)
    {
        this.pOutfit = value;
        ExecRefresh(1);
    }

    public void RefreshPosition()
    {
        RequestRefresh();
    }

    protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
    {
        // A row with no outfit assigned is left untouched.
        if (pOutfit == null)
            return;

        // The GameObject is renamed after the outfit, with "(Clone)" appended.
        gameObject.name = pOutfit.outfit.name+"(Clone)";
        txtEntry.text = pOutfit.outfit.name;
        txtDate.text = pOutfit.core.dtbuy;
        txtPrice.text = pOutfit.core.price_token.ToString();
        pOutfit.outfit.SetImageTo(img1, OutfitIconLocation.PURCHASES,
                                        img1Front, img1Back,
                                        img2);
    }
}
