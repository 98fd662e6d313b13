/*
 * Fills one material slot with the item icon and an owned/needed count, and returns whether the
 * player holds enough.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MaterialBox : MonoBehaviour {
    public bool SetMaterial(DefProfessionRecipeMaterial material) {
        // ---------------------------------
        // Check if user has enough
        PlayerItem yours = MyPlayer.Get().GetItemByItemId(material.item_id);
        int qty = yours?.core.qty ?? 0;
        bool enough = qty >= material.amount;

        // ---------------------------------
        material.item.SetIconTo(imgIcon);
        txtAmount.text = (qty > 999 ? "**" : qty.ToString()) + "/" + material.amount.ToString();
        txtAmount.color = enough ? Color.white : UIX.colorNegativeBright;
        return enough;
    }

    [SerializeField] private TextMeshProUGUI txtAmount;
    [SerializeField] private Image imgIcon;
}
