/*
 * Compact gear slot on the units screen. A click passes the slot to the units controller.
 * SetPlayerItem, SetDisabled and SetEmpty(true) change the slot's state and then request a
 * refresh, and OnRefreshRequested draws either the empty-slot look or the item icon. SetEmpty()
 * with no argument only clears state and does not redraw, so a caller can wipe every slot first
 * and then repaint only the ones left empty. The placeholder sprite is loaded on first use and
 * cached.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class GearSlotMini : StereoBehaviour
{
    [SerializeField] private ItemIcon itemIcon;
    [SerializeField] public ItemSlot itemSlot;

    private bool disabled;
    public PlayerUnit pUnit;
    public PlayerItem pItem;
    private Sprite slotImage;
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

    void Start()
    {
        itemIcon.clickPointer.SetOnClick(() => {
            CanvasController.Units().OnClickGearSlot(this);
        });
        itemIcon.ShowEquipped(false);
    }
    /// <summary>
    /// The default (false) resets fields only. Passing true also drops the tooltip and redraws the
    /// slot as empty.
    /// </summary>
    public void SetEmpty(bool full = false)
    {
        pUnit = null;
        pItem = null;
        disabled = false;
        if (full)
        {
            itemIcon.tooltipHandler.Unset();
            RequestRefresh();
        }
    }
    public void SetPlayerItem(PlayerUnit unit, PlayerItem item)
    {
        pUnit = unit;
        pItem = item;
        disabled = false;
        RequestRefresh();
    }
    public void SetDisabled()
    {
        disabled = true;
        RequestRefresh();
    }
    protected override void OnRefreshRequested(List<int> types)
    {
        if (pItem == null)
        {
            itemIcon.SetEmptySlot(itemSlot);
            return;
        }
        // Equipped items are drawn with quantity 0.
        itemIcon.SetPlayerItem(pItem, true);
        itemIcon.SetQty(0);
    }

    public Sprite SlotImage()
    {
        if (slotImage == null)
        {
            var slotCode = itemSlot.ToString();
            // Digits and hyphens are stripped, so ACCESSORY1 becomes ACCESSORY. A numbered slot
            // can then fall back to a shared icon path.
            var slotCode2 = Regex.Replace(slotCode, "[\\d-]", string.Empty);
            slotImage = UIX.LoadSpriteFallback("UI/Icons/GearSlots/" + slotCode, "UI/Icons/GearSlots/" + slotCode2);
        }
        return slotImage;
    }
    public string SlotDefault()
    {
        return "---";
    }

    public ItemType GetItemType()
    {
        // Throws KeyNotFoundException for any slot missing from typeBySlot.
        return typeBySlot[itemSlot];
    }

}
