/*
 * Shows one shop row with the item name, its price and any stock limit, and tells whether the
 * player can buy it now.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class ShopItemEntry : StereoBehaviour {

    [SerializeField] public ItemIcon itemIcon;
    [SerializeField] TextMeshProUGUI txtItem;
    [SerializeField] TextMeshProUGUI txtPrice;
    [SerializeField] TextMeshProUGUI txtQty;
    [SerializeField] public ClickPointer pointer;
    [SerializeField] public DragPointer dragPointer;
    public ShopItem sItem;

    /// <summary>
    /// Rows match by item_id, so two shop entries with the same item map to one row.
    /// </summary>
    public bool IsItem(ShopItem sItem) {
        return (this.sItem.core.item_id == sItem.core.item_id);
    }

    public void SetItem(ShopItem shopItem) {
        sItem = shopItem;
        itemIcon.SetItem(sItem.item,true);
        itemIcon.SetQty(sItem.core.stock);
    }

    public bool canBuy {
        get{
            // Checks the price of a single unit against current gold, then checks stock.
            if( sItem.item.core.buy_value > MyPlayer.Get().GetGold())
                return false;
            return sItem.inStock;
        }
    }

    public void RemoveStock(int qty){
        sItem.RemoveStock(qty);
        RequestRefresh();
    }

    protected override void OnRefreshRequested(List<int> types) {

        if (sItem == null) return;

        Item item = sItem.item;

        item.SetNameTo(txtItem);

        DefShopItem core = sItem.core;

        string txt = "";
        float alpha = 1;

        // Only limited stock shows a counter: stock 0 of 10 prints 0 / 10 and fades the row to 0.3
        // alpha, while unlimited stock leaves the text empty.
        if(core.max_stock > 0) {
            txt = $"Estoque: {core.stock} / { core.max_stock }";
            alpha = (core.stock == 0 ? .3f : 1);
        }

        txtQty.text = Translator.Translate(txt);
        txtQty.gameObject.SetActive(true);
        txtPrice.text = item.core.buy_value.ToCurrency();
        txtPrice.color = (canBuy ? Color.white : UIX.colorNegativeBright);

        itemIcon.SetQty(sItem.core.stock);

        base.gameObject.SetAlpha(alpha);

    }

}
