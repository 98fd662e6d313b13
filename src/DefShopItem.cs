using System;

/// <summary>
/// One NPC shop entry. A max_stock of 0 means unlimited stock.
/// </summary>
[Serializable]
public class DefShopItem
{
    public int item_id;
    public int stock;
    public int max_stock;
}
