/*
 * Lists an NPC's stock as a grid of ShopItemEntry rows. LoadNPC fetches the items and SetSource
 * stores them. Each refresh then creates any missing rows, hides the ones the item filter rejects
 * and reorders the rest. The owner sets the click and drop callbacks, and they are read only when
 * a row is used, so they can be set before or after rows exist. Empty clears the grid and both
 * lists, since a refresh only adds rows and never removes them.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShopList : StereoBehaviour {

	[SerializeField] GameObject goGrid;
	[SerializeField] GameObject goLoading;
	[SerializeField] ItemFilter itemFilter;
	[SerializeField] DragAndDropControl ddControl;

	List<ShopItem> shopItems = new List<ShopItem>();
	List<ShopItemEntry> entries = new List<ShopItemEntry>();
    Func<ShopItemEntry, ShopItemEntry, int> sortFunction = MyInventoryController.SortItemsDefault;

    bool loading;

    private Action<ShopItemEntry> onDropEntry;
    private Action<ShopItemEntry> onClickEntry;

    public override string GetLogKey() {
        return "ShopList";
    }

    void Awake() {
        Log("Start()");

        // Changing the filter selection re-runs the refresh, so row visibility follows it.
        if (itemFilter != null)
			itemFilter.mSelected.OnChange((newvalue,oldvalue) => {
				Debug.Log($"itemFilter.filtered changed from {oldvalue} to {newvalue}");
				RequestRefresh();
			});
    }

    public void Empty() {
        Log("Empty()");

        goGrid.Empty();

        shopItems = new List<ShopItem>();
        entries = new List<ShopItemEntry>();

    }

    public async void LoadNPC(int npc_id) {

        Log($"LoadNPC({npc_id})");

        SetLoading(true);

        WsGetShopData result = await NPCService.GetShopItems(npc_id);

        if (result.status) {

			int i=0;
			// position is 1-based: the first item gets 1 because i is incremented before it is
			// used.
			List<ShopItem> list = result.items.ConvertAll(si =>{
				Item item = new Item(si.item_id);
				return new ShopItem {core=si, item=item, position=++i};
				});
            SetSource(list);

            SetLoading(false);

        } else {
            
            ModalController.Get().Alert("$failed_get_shop_items", result.error);

        }


        SetLoading(false);

    }

	public void SetSource(List<ShopItem> list) {

        Log($"SetSource({list.Count})");

        shopItems = list;

		if (itemFilter != null)
            itemFilter.SetItems(list.ConvertAll(sItem => sItem.item));

        RequestRefresh();

	}

    public void SetLoading(bool flag) {
        loading = flag;
        RequestRefresh();
    }

	bool IsVisible(ShopItem sItem) {

		if (itemFilter == null)
			return true;


		if (!sItem.item.MatchesFilter(itemFilter.filter))
			return false;

		return true;

	}

    protected override void OnRefreshRequested(List<int> types) {

        Log($"OnRefreshRequested() loading={loading}, items={shopItems.Count}");

        if(goLoading != null) {
            goLoading.SetActive(loading);
        }

        if(itemFilter != null) {
            itemFilter.RequestRefresh();
        }

		// GetEntry with createIfMissing builds rows for new items and keeps the rows that already
		// exist.
		shopItems.ForEach( sItem => GetEntry(sItem, true));

		int sibIndex = 0;

		// Hidden rows get no place; each shown row takes sibIndex, and the value SetSibIndex
		// returns is used for the next shown row.
		foreach (ShopItemEntry row in entries) {
			bool pass = IsVisible(row.sItem);

			row.SetActive(pass);

			if (!pass) continue;

			row.RequestRefresh();

			sibIndex = row.SetSibIndex(sibIndex);

		}

    }

	ShopItemEntry GetEntry(ShopItem sItem, bool createIfMissing = false) {
		ShopItemEntry entry = entries.Find(x => x.IsItem(sItem));
		if (entry == null && createIfMissing) {
			entry = CreatEntry(sItem);
		}
		return entry;
	}

    ShopItemEntry CreatEntry(ShopItem sItem) {
		GameObject go = UIX.Add("Prefabs/UI/Shop/ShopItemEntry",true,goGrid);
		ShopItemEntry entry = go.GetComponent<ShopItemEntry>();
		entry.SetItem(sItem);
		// The row and its icon both call the same click callback.
		entry.pointer.SetOnClick(()=> {
            if(onClickEntry != null)
			    onClickEntry(entry);
		});

        entry.itemIcon.clickPointer.SetOnClick(()=> {
            if(onClickEntry != null)
                onClickEntry(entry);
        });

        if (ddControl != null) {
			ddControl.RegisterPointer(entry.dragPointer, () => {
                if (onDropEntry != null)
					onDropEntry(entry);
			});
		}

		// A divider prefab is added after each row and tied to it through AttachActive.
		GameObject goDivider = UIX.Add("Prefabs/UI/Shop/ItemRowDivider",true,goGrid);
		entry.AttachActive(goDivider);
		entries.Add(entry);

		return entry;
	}

    public void SetOnDropEntry(Action<ShopItemEntry> action) {
        onDropEntry = action;
    }

    public void SetOnClickEntry(Action<ShopItemEntry> action) {
        onClickEntry = action;
    }

}
