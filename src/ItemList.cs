/*
 * Shows a player's items as a grid of pooled ItemIcon objects, grouping items into ItemListEntry
 * stacks. SetPlayerItems resets the entries and also hands the list to the optional ItemFilter,
 * and both the filter's selection changes and every show flag request a refresh here. A refresh
 * rebuilds entries from playerItems by visibility, returns the icons of emptied entries to the
 * pool, sorts with sortFunction and lays out the visible icons in sibling order. Icons are reused
 * through their poolable flag and wired to the callbacks that callers set with the SetOn*Entry
 * methods.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemList : StereoBehaviour
{
    public override string GetLogKey()
    {
        return "ItemList";
    }

    [SerializeField]
    GameObject goGrid;
    [SerializeField]
    GameObject goLoading;
    [SerializeField]
    ItemFilter itemFilter;
    [SerializeField]
    DragAndDropControl ddControl;
    [SerializeField]
    Image imgBg;
    [SerializeField]
    GridLayoutFitter outsideGridFitter;

    [SerializeField]
    PlayerItemAmountType displayAmount;

    [SerializeField]
    bool showEquipped = true;
    [SerializeField]
    bool showBound = true;
    [SerializeField]
    bool showQuestItem = true;
    [SerializeField]
    bool stacking = true;

    UISoundCode onClickCode = UISoundCode.NONE;
    bool loading = false;

    List<PlayerItem> playerItems = new List<PlayerItem>();

    List<ItemIcon> poolItemIcons = new List<ItemIcon>();
    List<ItemListEntry> entries = new List<ItemListEntry>();

    System.Action<ItemListEntry> onDropEntry;
    System.Action<ItemListEntry> onClickEntry;
    System.Action<ItemListEntry> onRightClickEntry;
    System.Action<ItemListEntry> onMouseEnterEntry;
    System.Action<ItemListEntry> onMouseExitEntry;
    /// <summary>
    /// With a null sortFunction the refresh treats all pairs as equal.
    /// </summary>
    System.Func<ItemListEntry, ItemListEntry, int> sortFunction = MyInventoryController.SortItemsDefault;

    void Awake()
    {
        if (itemFilter != null)
        {
            itemFilter.mSelected.OnChange(() =>
            {
                RequestRefresh();
            });
        }

        return;
    }

    internal override void OnDisable()
    {
        base.OnDisable();

        // Disabling marks every icon as poolable, so a later refresh may hand them to other
        // entries.
        poolItemIcons.ForEach((ci) => ci.SetPoolable(true));
    }

    public void SetGrid(GameObject go)
    {
        goGrid = go;
    }

    public void Empty()
    {
        // Icons are only marked reusable, not destroyed; the entries that held them are discarded
        // with the old list.
        poolItemIcons.ForEach((p) => p.SetPoolable(true));
        playerItems = new List<PlayerItem>();
        entries = new List<ItemListEntry>();
    }

    public void SetPlayerItems(List<PlayerItem> list)
    {
        Empty();

        // The list is stored as given and not copied, and the same reference is passed to the
        // filter.
        playerItems = list;

        if (itemFilter != null)
            itemFilter.SetPlayerItems(list);

        RequestRefresh();
    }

    public void ApplyFilter(ItemFilterFilter filter)
    {
        if (itemFilter != null)
            itemFilter.SetFilter(filter);

        RequestRefresh();
    }

    public ItemFilterFilter GetFilter()
    {
        return itemFilter == null ? ItemFilterFilter.NONE : itemFilter.filter;
    }

    public void OffsetAmount(PlayerItem pItem, int amount)
    {
        ItemListEntry entry = GetEntry(pItem);
        if (entry == null)
            return;

        // The offset changes only the amount the entry shows, not the underlying items; for
        // example, an amount of 5 with an offset of -2 shows 3.
        entry.ChangeOffset(amount);
    }

    public void RemoveAmount(int player_item_id, int amount)
    {
        // Entries are looked up by the id of their base player item, so this reaches an entry only
        // through its current pItemBase.
        ItemListEntry entry = entries.Find(x => x.id == player_item_id);
        if (entry == null)
            return;

        entry.ChangeOffset(amount);
    }

    public void UpdatePlayerItem(PlayerItem pItem)
    {
    }

    public void ShowEquipped(bool flag)
    {
        showEquipped = flag;

        if (itemFilter != null)
            itemFilter.ShowEquipped(flag);

        RequestRefresh();
    }

    public void SetInsider()
    {
        imgBg.color = UIX.colorTransparent;
        outsideGridFitter.enabled = true;
    }

    public void ShowBound(bool flag)
    {
        showBound = flag;

        if (itemFilter != null)
            itemFilter.ShowBound(flag);

        RequestRefresh();
    }

    public void ShowQuestItems(bool flag)
    {
        showQuestItem = flag;

        if (itemFilter != null)
            itemFilter.ShowQuestItems(flag);

        RequestRefresh();
    }

    public void SetStacking(bool flag)
    {
        stacking = flag;
        // The current list is passed as the argument before Empty replaces the field, so the same
        // items are regrouped from scratch.
        SetPlayerItems(playerItems);
        RequestRefresh();
    }

    public void SetDisplayAmount(PlayerItemAmountType value)
    {
        displayAmount = value;

        RequestRefresh();
    }

    public void SetOnClickSound(UISoundCode code)
    {
        onClickCode = code;

        RequestRefresh();
    }

    public void SetLoading(bool flag)
    {
        loading = flag;

        RequestRefresh();
    }

    public void SetSorting(Func<ItemListEntry, ItemListEntry, int> sorting)
    {
        sortFunction = sorting;
    }

    /// <summary>
    /// Uses the same show flags as ItemFilter but checks them against the filter's current
    /// selection; without a filter only the flags apply.
    /// </summary>
    bool IsVisible(PlayerItem pItem)
    {
        if (!showEquipped && pItem.pureGearEquipped)
            return false;

        if (!showBound && pItem.bound)
            return false;

        if (!showQuestItem && pItem.questItem)
            return false;

        if (itemFilter == null)
            return true;

        if (!pItem.item.MatchesFilter(itemFilter.filter))
            return false;

        return true;
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        if (goLoading != null)
            goLoading.SetActive(loading);

        if (itemFilter != null)
        {
            // May select the first needed category before the items are tested against the filter
            // below.
            itemFilter.EnsureFirstFilter();
            itemFilter.RequestRefresh();
        }

        // Every entry starts out inactive and empty; entries that receive at least one visible
        // item are reactivated and keep their existing icon.
        entries.ForEach(entry =>
        {
            entry.active = false;
            entry.list.Clear();
        });

        foreach (PlayerItem pItem in playerItems)
        {
            if (!IsVisible(pItem))
                continue;

            ItemListEntry entry = GetEntry(pItem, true);

            // GetEntry has already added the item to a newly created entry; Add skips it because
            // the list already contains it.
            entry.Add(pItem);
            entry.active = true;
        }

        // cleanup unused icons
        entries
            .FindAll(entry => !entry.active)
            .ForEach(entry => entry.itemIcon.SetPoolable(true));

        entries.RemoveAll(entry => !entry.active);

        // Entries kept from before hold on to their icons.
        entries.ForEach(entry =>
        {
            if (entry.itemIcon != null)
                entry.itemIcon.SetPoolable(false);
        });
    
        entries.Sort((a, b) => (sortFunction?.Invoke(a, b) ?? 0));

        // reposition
        int sibIndex = 0;
        foreach (ItemListEntry entry in entries)
        {
            // New entries get their icon here, taken from the pool or created.
            ItemIcon itemIcon = GetIcon(entry, true);
            bool visible = IsVisible(entry.pItemBase);
            itemIcon.SetActive(visible);
            if (onClickCode != UISoundCode.NONE)
            {
                itemIcon.clickPointer.onClickSound = onClickCode;
            }
            if (visible)
            {
                itemIcon.SetShowGearAmount(stacking);
                entry.SetDisplayAmount(displayAmount);
                // SetSibIndex returns the next index, so visible icons take consecutive sibling
                // positions in sorted order.
                sibIndex = itemIcon.SetSibIndex(sibIndex);
            }
        }
    }

    ItemListEntry GetEntry(PlayerItem pItem, bool createIfMissing = false)
    {
        ItemListEntry entry = entries.Find((x) => x.IsPlayerItem(pItem));

        if (entry == null && createIfMissing)
        {
            entry = new ItemListEntry();
            entry.Add(pItem);
            entries.Add(entry);
        }

        return entry;
    }

    ItemIcon GetIcon(ItemListEntry entry, bool createIfMissing = false)
    {
        if (entry.itemIcon == null && createIfMissing)
        {
            entry.itemIcon = CreateIcon(entry);
        }

        return entry.itemIcon;
    }

    ItemIcon CreateIcon(ItemListEntry entry, bool showTooltip = true)
    {
        // Reuses the first poolable icon, and only instantiates the prefab under goGrid when none
        // is free; new icons join the pool.
        ItemIcon itemIcon = poolItemIcons.Find((x) => x.poolable);

        if (itemIcon == null)
        {
            itemIcon = UIX.Add("Prefabs/UI/Items/ItemIcon", true, goGrid).GetComponent<ItemIcon>();

            poolItemIcons.Add(itemIcon);
        }

        if (ddControl != null)
        {
            // The callbacks capture this entry, so each one reports the entry the icon was set up
            // for; a reused icon is registered again for its new entry.
            ddControl.RegisterPointer(itemIcon.dragPointer, () => onDropEntry?.Invoke(entry), true);
        }

        itemIcon.clickPointer.SetOnClick(() =>
        {
            onClickEntry?.Invoke(entry);
        }, true);

        itemIcon.clickPointer.SetOnRightClick(() =>
        {
            onRightClickEntry?.Invoke(entry);
        });

        itemIcon.hoverPointer.SetOnMouseEnter(() =>
        {
            onMouseEnterEntry?.Invoke(entry);
        }, true);


        itemIcon.hoverPointer.SetOnMouseExit(() =>
        {
            onMouseExitEntry?.Invoke(entry);
        }, true);

        itemIcon.SetPlayerItem(entry.pItemBase, showTooltip);
        // Clearing poolable claims the icon so later CreateIcon calls skip it.
        itemIcon.SetPoolable(false);

        return itemIcon;
    }

    public void SetOnDropEntry(System.Action<ItemListEntry> action)
    {
        onDropEntry = action;
    }

    public void SetOnClickEntry(System.Action<ItemListEntry> action)
    {
        onClickEntry = action;
    }

    public void SetOnRightClickEntry(System.Action<ItemListEntry> action)
    {
        onRightClickEntry = action;
    }

    public void SetOnMouseEnterEntry(System.Action<ItemListEntry> action)
    {
        onMouseEnterEntry = action;
    }

    public void SetOnMouseExitEntry(System.Action<ItemListEntry> action)
    {
        onMouseExitEntry = action;
    }



}
