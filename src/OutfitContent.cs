/*
 * Content panel for one outfit section. On its first refresh it fetches that section's outfits
 * from the cash shop. Each refresh keeps the outfits usable for the player's body, marks them
 * bought, sorts them, and creates or updates one OutfitEntry per outfit id. ClearContent resets
 * the caches and child objects, so the next refresh rebuilds everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutfitContent : ImprovedMonoBehavior
{
	[SerializeField]
	public OutfitSectionCode code;
    [SerializeField]
    private GameObject goContent;
    /// <summary>
    /// Section cache; an empty list causes a refetch, and a section with no outfits refetches on
    /// every refresh.
    /// </summary>
    private List<OutfitItem> oItems = new List<OutfitItem>();
    /// <summary>
    /// Keyed by outfit id, so each outfit gets only one entry and later refreshes only update its
    /// flags.
    /// </summary>
    private Dictionary<int, OutfitEntry> outfitEntries = new Dictionary<int, OutfitEntry>();
    public void ClearContent()
    {
        oItems.Clear();
        outfitEntries.Clear();
        goContent.transform.Empty();
    }
    public void UpdateIfNeeded(bool force = false)
    {
        // Inactive panels are skipped unless forced; SetSelected refreshes them when they are
        // shown.
        if(isActiveAndEnabled || force)
        {
            RefreshList();
        }
    }
    private void RefreshList()
    {
        if(oItems.Count == 0)
        {
            ClearContent();
            oItems = CanvasController.CashShop().GetOutfits(code);
        }
        MyPlayer player = MyPlayer.Get();
        List<OutfitItem> usable = oItems.FindAll(oItem => oItem.CanBeUsed(player.core.body));
        usable.ForEach(oItem => oItem.bought = player.IsBought(oItem));
        // Bought outfits come first, then higher ids: bought 3, unbought 9 and unbought 4 sort as
        // 3, 9, 4.
        usable.Sort((a, b)=>{
            if(a.bought && !b.bought) return -1;
            if(!a.bought && b.bought) return  1;
            return b.core.id.CompareTo(a.core.id);
        });
		// Entries that already exist are not reordered; only new entries are added after them.
		usable.ForEach(UpdateOufitEntry);
    }
	private void UpdateOufitEntry(OutfitItem oItem)
	{
		int id = oItem.core.id;
        OutfitEntry entry;
		if(outfitEntries.TryGetValue(id, out entry))
		{
			entry.UpdateFlags();
		}
		else
		{
			entry = UIX.Add("Prefabs/UI/CashShop/OutfitEntry", true, goContent).GetComponent<OutfitEntry>();
			entry.SetItem(oItem);
			outfitEntries[id] = entry;
		}
	}
    public void SetSelected(bool flag)
    {
        gameObject.SetActive(flag);
        if(flag) RefreshList();
    }
}
