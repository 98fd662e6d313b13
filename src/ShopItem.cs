/*
 * Pairs a shop entry's data with its item; a max_stock of 0 means unlimited, so stock is then
 * never checked or reduced.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItem {

    public DefShopItem core;
    public int position;
    public Item item;
    public ShopItemEntry shopRow;

    public bool inStock { get{
        if(core.max_stock == 0) {
            return true;
        }
        return core.stock > 0;
    }}

    public void RemoveStock(int qty) {
        if(core.max_stock == 0)
            return;
        core.stock -= qty;
    }

}
