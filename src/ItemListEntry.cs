/*
 * Represents one stack of player items shown by a single icon: items that share a stackKey, or an
 * equipped item matched by its id. amount is the sum of each item's amount for displayAmount plus
 * a manual offset, and UpdateIcon pushes it to the icon, fading the icon at zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemListEntry
{
    public PlayerItem pItemBase;
    public ItemIcon itemIcon;
    public List<PlayerItem> list = new List<PlayerItem>();
    public bool active = true;

    public PlayerItemAmountType displayAmount;

    public bool IsPlayerItem(PlayerItem otherPItem)
    {
        // an equipped item is never stacked
        if (!otherPItem.equipped && !pItemBase.equipped )
            return (this.pItemBase.stackKey == otherPItem.stackKey);

        // If either item is equipped, only an identical id matches; for example, two unequipped
        // items with the same stackKey share one entry.
        return this.id == otherPItem.core.id;
    }

    public bool IsItem(Item item)
    {
        return this.item_id == item.core.id;
    }

    public bool Add(PlayerItem pItem)
    {
        if (pItemBase == null)
            pItemBase = pItem;

        if (!IsPlayerItem(pItem))
            return false;

        if (!list.Contains(pItem))
            list.Add(pItem);

        UpdateAmount();

        return true;
    }

    public void UpdateAmount()
    {
        _amount = 0;
        list.ForEach((pItem) => _amount += pItem.GetAmount(displayAmount));
        // After summing, items with zero amount are dropped and the base moves to the first
        // remaining item; if none remain, the old base is kept.
        list.RemoveAll((pItem) => pItem.GetAmount(displayAmount) == 0);

        if (list.Count > 0)
            pItemBase = list[0];

        UpdateIcon();
    }

    public void ChangeOffset(int value)
    {
        _offset += value;
        UpdateIcon();
    }

    public void SetDisplayAmount(PlayerItemAmountType value)
    {
        displayAmount = value;
        UpdateAmount();
    }

    public void UpdateIcon()
    {
        if (itemIcon == null)
            return;

        itemIcon.SetQty(amount);
        itemIcon.SetFaded(amount == 0);
    }


    int _amount = 0;
    int _offset = 0;

    public int id { get { return pItemBase?.core.id ?? 0; } }
    public int item_id { get { return pItemBase?.core.item_id ?? 0; } }
    public string name { get { return pItemBase?.item.core.name; } }
    /// <summary>
    /// The setter writes only _amount, and the offset survives the recalculation in UpdateAmount.
    /// </summary>
    public int amount { get { return _amount + _offset; } set { _amount = value; } }
}
