/*
 * Keeps the selected category filter for a set of items and shows only the filter buttons under
 * which at least one item would stay visible. The selection lives in mSelected, which Awake hands
 * to every ItemFilterEntry, so a button click writes straight into it. A change to the selection,
 * a new item list or any show flag requests a refresh. On refresh each entry is activated if it is
 * needed and marked selected if it matches the current filter; if no active entry is selected, the
 * selection falls back to NONE.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class ItemFilter : StereoBehaviour
{
    public override string GetLogKey()
    {
        return "ItemFilter";
    }

    [SerializeField]
    List<ItemFilterEntry> filters = new List<ItemFilterEntry>();

    [SerializeField]
    bool showEquipped = true;
    [SerializeField]
    bool showBound = true;
    [SerializeField]
    bool showQuestItem = true;

    /// <summary>
    /// When set, pItems takes precedence over items in IsFilterNedded, because SetPlayerItems fills
    /// both lists.
    /// </summary>
    List<PlayerItem> pItems;
    List<Item> items;

    public MutableVar<ItemFilterFilter> mSelected = new MutableVar<ItemFilterFilter>(ItemFilterFilter.NONE);

    public ItemFilterFilter filter { get { return mSelected.Get(); } }

    void Awake()
    {
        filters.ForEach(f =>
        {
            f.SetVariable(mSelected);
        });

        mSelected.OnChange(() =>
        {
            RequestRefresh();
        });

        Unset();
    }

    void Unset()
    {
        mSelected.Set(ItemFilterFilter.NONE, true);
    }

    public void SetPlayerItems(List<PlayerItem> value)
    {
        pItems = value;
        SetItems(pItems.ConvertAll<Item>((pItem) => pItem.item));
    }

    public void SetItems(List<Item> value)
    {
        items = value;

        RequestRefresh();
    }

    public void EnsureFirstFilter()
    {
        // Picks a default only when nothing is selected, whereas ForceFirstFilter replaces any
        // existing selection.
        if (filter != ItemFilterFilter.NONE)
            return;

        ForceFirstFilter();
    }

    public void ForceFirstFilter()
    {
        if (items == null)
            return;

        // The first entry in serialized list order whose filter leaves at least one item visible
        // wins; with no matching entry the selection stays as it is.
        ItemFilterEntry entry = filters.Find(f => IsFilterNedded(f));

        if (entry != null)
            SetFilter(entry.filter);
    }

    public void SetFilter(ItemFilterFilter filter)
    {
        mSelected.Set(filter, true);
    }

    public void ShowEquipped(bool flag)
    {
        showEquipped = flag;

        RequestRefresh();
    }

    public void ShowBound(bool flag)
    {
        showBound = flag;

        RequestRefresh();
    }

    public void ShowQuestItems(bool flag)
    {
        showQuestItem = flag;

        RequestRefresh();
    }

    bool IsVisible(Item item, ItemFilterFilter itemFilter)
    {
        if (!item.MatchesFilter(itemFilter))
            return false;

        if (!showQuestItem && item.isQuestItem)
            return false;

        return true;
    }

    /// <summary>
    /// Unlike the Item overload, this one also applies the equipped and bound flags, and it reads
    /// quest status from pItem.questItem rather than item.isQuestItem.
    /// </summary>
    bool IsVisible(PlayerItem pItem, ItemFilterFilter itemFilter)
    {
        if (!pItem.item.MatchesFilter(itemFilter))
            return false;

        if (!showEquipped && pItem.pureGearEquipped)
            return false;

        if (!showBound && pItem.bound)
            return false;

        if (!showQuestItem && pItem.questItem)
            return false;

        return true;
    }

    /// <summary>
    /// For example, with showBound false and every item in a category bound, that category's button
    /// counts as not needed and is hidden.
    /// </summary>
    bool IsFilterNedded(ItemFilterEntry entry)
    {
        if (pItems != null)
            return pItems.Any((pItem) => IsVisible(pItem, entry.filter));
        else
        if (items != null)
            return items.Any((item) => IsVisible(item, entry.filter));
        else
            return false;
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        bool anySelected = false;

        filters.ForEach(f =>
        {
            bool needed = IsFilterNedded(f);

            f.SetActive(needed);

            if (needed)
            {
                if (f.SetSelectedIf(filter))
                {
                    anySelected = true;
                }
            }
        });

        // This covers a selected filter whose button was just hidden, so the selection does not
        // stay on a category that has no visible button.
        if (!anySelected)
            Unset();
    }

}
