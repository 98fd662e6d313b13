/*
 * Shows one equipped item in a gear slot. SetPlayerItem and SetItem store the unit and item, set
 * the icon and name text, apply rarity styling, recompute the item's damage for that unit and
 * prepare the tooltip. UnsetItem puts back the slot's placeholder icon and "---" text.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GearSlot : GenericSlot
{
    [SerializeField] ItemTooltipHandler tooltipHandler;
    public ItemSlot itemSlot;
    public bool open;
    public PlayerUnit pUnit;
    public PlayerItem pItem;
    public Item item;

    public void SetPlayerItem(PlayerUnit unit, PlayerItem pItem)
    {
        this.pItem = pItem;
        SetItem(unit, pItem.item);
    }
    public void SetItem(PlayerUnit pUnit, Item item)
    {
        this.pUnit = pUnit;
        this.item = item;
        SetIconSprite(item.core.sprite);
        SetValue(item.core.name);
        SetQuality();
        // Damage is worked out for this unit before the tooltip setup, which receives the same
        // unit and item.
        item.CalculateDamage(pUnit);
        tooltipHandler.Setup(pUnit, item, ItemTooltipSource.GEARSLOT);
    }
    private void SetQuality()
    {
        item?.SetRarityTo(txtValue);
    }
    /// <summary>
    /// Both accessory slots map to ACCESSORY and both consumable slots map to GCONSUMABLE.
    /// GetItemType throws KeyNotFoundException for any slot not listed here.
    /// </summary>
    Dictionary<ItemSlot, ItemType> typeBySlot = new Dictionary<ItemSlot, ItemType>()
    {
        { ItemSlot.HAND1, ItemType.HAND1 },
        { ItemSlot.HAND2, ItemType.HAND2 },
        { ItemSlot.HEAD, ItemType.HEAD },
        { ItemSlot.BODY, ItemType.BODY },
        { ItemSlot.FEET, ItemType.FEET },
        { ItemSlot.ACCESSORY1, ItemType.ACCESSORY },
        { ItemSlot.ACCESSORY2, ItemType.ACCESSORY },
        { ItemSlot.CONSUMABLE1, ItemType.GCONSUMABLE },
        { ItemSlot.CONSUMABLE2, ItemType.GCONSUMABLE },
    };
    public ItemType GetItemType()
    {
        return typeBySlot[itemSlot];
    }
    public Sprite SlotImage()
    {
        return UIX.LoadSprite("UI/Icons/GearSlots/" + GetItemType().ToString());
    }
    public string SlotDefault()
    {
        return "---";
    }
    public void UnsetItem()
    {
        SetIconSprite(SlotImage());
        SetValue(SlotDefault());
        // The item is cleared before SetQuality runs, so its null-conditional call does nothing
        // for an emptied slot.
        item = null;
        SetQuality();
    }
}
