/*
 * Runs the inventory window: an ItemList of the player's items with left-click use and a
 * right-click menu to use or drop. Use is routed by item data in a fixed order: quest start,
 * recipe unlock, items needing a target unit (handed to ItemUseController), then teleport.
 * Teleport and drop change local player state before calling the server, while recipe learning
 * only checks locally and applies after the server succeeds. The list filter survives a close in a
 * static field, and the show-equipped toggle is bound through AttachVar.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class MyInventoryController : StereoBehaviour, IClosableWindow {

	[SerializeField]
	private ItemList itemList;

	[SerializeField]
	private List<InventoryHelpBlock> helpBlocks = new List<InventoryHelpBlock>();

	[SerializeField]
	private ToggleButton toggleEquipped;

	[SerializeField]
	private bool showEquippedByDefault;

	[SerializeField]
	private ItemUseController itemUseCtrl;

	[SerializeField]
	private Button btnBack;

	/// <summary>
	/// Static, so the filter saved by CloseWindow is reapplied on the next OpenWindow, even by
	/// another instance; NONE means there is nothing to restore.
	/// </summary>
	private static ItemFilterFilter lastFilter = ItemFilterFilter.NONE;
	/// <summary>
	/// Types usable by a click without a target unit; together with needTargetTypes they decide
	/// what CanClickItem allows.
	/// </summary>
	private static List<ItemType> clickableTypes = new List<ItemType>() { ItemType.QUESTSTARTER, ItemType.RECIPE, ItemType.TELEPORT };
	private static List<ItemType> needTargetTypes = new List<ItemType>() { ItemType.GCONSUMABLE, ItemType.RECOVER, ItemType.BUFF_FIXED, ItemType.BUFF_TEMP };

	/// <summary>
	/// The window starts hidden. The toggle is bound to "show-equipped" under DataPrefix.INVENTORY
	/// with showEquippedByDefault as default, and later changes go to OnToggleEquipped.
	/// </summary>
	private void Awake() {
		gameObject.SetActive(false);
		toggleEquipped.AttachVar(DataPrefix.INVENTORY, "show-equipped", showEquippedByDefault);
		toggleEquipped.selected.OnChange(OnToggleEquipped);

		btnBack.onClick.AddListener(() => {
			CloseWindow();
		});

		RequestRefresh();
	}

	/// <summary>
	/// Makes sure the item-use sub-window starts closed.
	/// </summary>
	private void Start() {
		itemUseCtrl.CloseWindow();
	}

	/// <summary>
	/// Closes any right-click menu so one opened on an item doesn't stay up once the window is
	/// disabled.
	/// </summary>
	internal override void OnDisable() {
		base.OnDisable();
		RightClickMenuController.RequestClose();
	}

	/// <summary>
	/// Items are set before the saved filter is reapplied, so the filter acts on the current items.
	/// </summary>
	public void OpenWindow() {
		transform.MoveToFront();
		ForceShowNormal();

		UIX.EnableCommands();
		UIX.AddWindowStack(this, true);

		RequestTranslate();
		SetItems();

		if (lastFilter != ItemFilterFilter.NONE) {
			itemList.ApplyFilter(lastFilter);
		}

		TutorialController.Trigger(TutxTrigger.OPEN_INVENTORY);
		helpBlocks.ForEach(hb => hb.RequestRefresh());
	}

	/// <summary>
	/// The item-use sub-window is closed and the filter read before hiding, so the next open can
	/// restore it.
	/// </summary>
	public bool CloseWindow() {
		itemUseCtrl.CloseWindow();
		lastFilter = itemList.GetFilter();
		TryHide();
		UIX.DisableCommands();
		return UIX.RemoveWindowStack(this, true);
	}

	public static void RequestClose() {
		MyInventoryController inv = CanvasController.Inventory();
		if (inv != null && inv.gameObject.activeSelf) {
			inv.CloseWindow();
		}
	}

	/// <summary>
	/// Click handlers and the toggle state are set before the items are handed to the list.
	/// </summary>
	public void SetItems() {
		itemList.SetOnClickEntry(entry => OnClickUseItem(entry.itemIcon));
		itemList.SetOnRightClickEntry(entry => ShowRightClickMenuItem(entry.itemIcon));
		itemList.ShowEquipped(toggleEquipped.selected.Get());
		itemList.SetPlayerItems(MyPlayer.Get().items);
		RequestRefresh();
	}

	/// <summary>
	/// All overloads end in the Item comparison; list and shop entries compare their player item or
	/// item.
	/// </summary>
	public static int SortItemsDefault(ItemListEntry a, ItemListEntry b) {
		return SortItemsDefault(a.pItemBase, b.pItemBase);
	}

	public static int SortItemsDefault(ShopItemEntry a, ShopItemEntry b) {
		return SortItemsDefault(a.sItem.item, b.sItem.item);
	}

	/// <summary>
	/// Unequipped items sort before equipped ones; ties fall through to the Item comparison.
	/// </summary>
	public static int SortItemsDefault(PlayerItem a, PlayerItem b) {
		if (!a.equipped && b.equipped) {
			return -1;
		}
		if (a.equipped && !b.equipped) {
			return 1;
		}
		return SortItemsDefault(a.item, b.item);
	}

	/// <summary>
	/// Keys in order: required_level descending, rarity descending, category and type ascending,
	/// unit_damage and base_value descending, id ascending, and 0 only for equal ids. Levels 5 and
	/// 10 give 1, so the level-10 item comes first; equal keys with ids 7 and 3 give 1, so id 3
	/// comes first.
	/// </summary>
	public static int SortItemsDefault(Item a, Item b) {
		if (a.core.required_level != b.core.required_level) {
			if (a.core.required_level < b.core.required_level) {
				return 1;
			} else {
				return -1;
			}
		} else if (a.core.rarity != b.core.rarity) {
			if (a.core.rarity < b.core.rarity) {
				return 1;
			} else {
				return -1;
			}
		} else if (a.core.category != b.core.category) {
			// Category and type return a difference, so only its sign matters to the sort.
			return a.core.category - b.core.category;
		} else if (a.core.type != b.core.type) {
			return a.core.type - b.core.type;
		} else if (a.unit_damage != b.unit_damage) {
			if (a.unit_damage < b.unit_damage) {
				return 1;
			} else {
				return -1;
			}
		} else if (a.core.base_value != b.core.base_value) {
			if (a.core.base_value < b.core.base_value) {
				return 1;
			} else {
				return -1;
			}
		} else if (a.core.id != b.core.id) {
			if (a.core.id > b.core.id) {
				return 1;
			} else {
				return -1;
			}
		} else {
			return 0;
		}
	}

	protected override void OnRefreshRequested(List<int> types) {
		itemList.RequestRefresh();
	}

	/// <summary>
	/// Equipped items are never usable from the list, whatever their type.
	/// </summary>
	private bool CanClickPlayerItem(PlayerItem pItem) {
		if (!CanClickItem(pItem.item)) {
			return false;
		}

		if (pItem.equipped) {
			return false;
		}

		return true;
	}

	private bool CanClickItem(Item item) {
		if (NeedTargetUnitFor(item)) {
			return true;
		}
		if (clickableTypes.Contains(item.core.type)) {
			return true;
		}

		return false;
	}

	private bool NeedTargetUnitFor(Item item) {
		return needTargetTypes.Contains(item.core.type);
	}

	private void ShowRightClickMenuItem(ItemIcon itemIcon) {
		RightClickMenuController menu = RightClickMenuController.Get();
		PlayerItem pItem = itemIcon.pItem;
		itemIcon.tooltipHandler.HideTooltip();
		menu.ResetItems();

		menu.AddItem(
				"$rc_use",
				"pictoicon_arrow_next",
				() => OnClickUseItem(itemIcon),
				CanClickPlayerItem(pItem),
				"dark"
		);

		menu.AddItem(
				"$rc_drop",
				"pictoicon_trash",
				() => OnClickDiscardItem(itemIcon),
				true,
				"dark"
		);

		menu.ShowAtGameObject(itemIcon.gameObject);
	}

	/// <summary>
	/// async void called from click and menu handlers. Each branch returns, so an item with both a
	/// quest id and a recipe id only starts the quest, and an item matching no branch just logs.
	/// </summary>
	private async void OnClickUseItem(ItemIcon itemIcon) {
		Debug.Log("OnClickUseItem()" + itemIcon.item.core.name);
		PlayerItem pItem = itemIcon.pItem;
		DefItem item = pItem.item.core;

		if (!CanClickPlayerItem(pItem)) {
			Debug.Log("cant click it. stop here " + item.type);
			return;
		}

		MyPlayer player = MyPlayer.Get();
		ModalController modalCtrl = ModalController.Get();
		int questId = item.start_quest_id;

		// The quest is added only when CheckQuest with "noquest" passes, and the icon stops
		// offering it once the add succeeds.
		if (questId != 0) {
			Debug.Log("got quest id");
			if (player.CheckQuest(questId, "noquest")) {
				WsFallbackData fdAddQuest = await player.AddQuest(questId, 0, true);
				if (fdAddQuest.status) {
					itemIcon.SetCanStartQuest(false);
				}
			}
			return;
		}

		int recipeId = item.unlock_recipe_id;
		if (recipeId != 0) {
			Debug.Log("got recipe id");
			if (await modalCtrl.WaitConfirmUnlockRecipe(recipeId)) {
				LearnRecipe(itemIcon);
			}
			return;
		}

		// Target-unit items are passed to itemUseCtrl and nothing more happens here.
		if (NeedTargetUnitFor(pItem.item)) {
			Debug.Log("need target unit");
			itemUseCtrl.SetPlayerItem(pItem);
			return;
		}

		// canTeleport false shows item.teleportError before any confirmation is asked.
		if (item.isTeleport) {
			Debug.Log("got teleport to map id " + item.teleportId + " " + item.teleportMap.name);
			if (!item.canTeleport) {
				modalCtrl.Alert("$teleport_map_failed", item.teleportError);
				return;
			}
			if (await modalCtrl.WaitConfirm("$teleport_map", "$teleport_map_areyousure@" + item.teleportMap.name, null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION)) {
				UseTeleport(itemIcon);
			}
			return;
		}

		Debug.Log("got nothing");
	}

	/// <summary>
	/// BeforeSend runs ahead of the local step; the local change comes first and a failed local
	/// result stops the server call.
	/// </summary>
	private async void UseTeleport(ItemIcon itemIcon) {
		PlayerItem pItem = itemIcon.pItem;
		int playerItemId = pItem.core.id;
		WsHelper.BeforeSend("$teleporting");

		// update state locally beforehand
		WsFallbackData fdLocal = MyPlayer.Get().UseTeleportScroll(pItem);
		WsHelper.AfterSend(
				fdLocal,
				() => ProcessResultTeleport(itemIcon, fdLocal),
				null,
				"$teleport_map_failed ($local)"
		);
		if (!fdLocal.status) {
			return;
		}

		// send action to server
		WsFallbackData fdRemote = await PlayerService.UseItem(playerItemId);
		WsHelper.AfterSend(
				fdRemote,
				null,
				() => ProcessResultTeleport(itemIcon, fdRemote),
				"$teleport_map_failed ($remote)"
		);
	}

	/// <summary>
	/// Success only refreshes the window; failure passes the result to FallbackData.
	/// </summary>
	private void ProcessResultTeleport(ItemIcon itemIcon, WsFallbackData result) {
		Debug.Log("ProcessResultTeleport()");
		if (result.status) {
			RequestRefresh();
		} else {
			MyPlayer.Get().FallbackData(result);
		}
	}

	/// <summary>
	/// The local step is only a check; player state learns the recipe in ProcessResultLearnRecipe
	/// after the server succeeds.
	/// </summary>
	private async void LearnRecipe(ItemIcon itemIcon) {
		PlayerItem pItem = itemIcon.pItem;
		int playerItemId = pItem.core.id;

		// check everything client-side first
		WsFallbackData fdLocal = MyPlayer.Get().CanLearnRecipe(pItem);
		WsHelper.AfterSend(fdLocal, null, null, "$unlock_recipe_failed (local)");
		if (!fdLocal.status) {
			return;
		}

		// send action to server
		WsFallbackData fdRemote = await PlayerService.LearnRecipe(playerItemId);
		await WsHelper.AfterSend(
				fdRemote,
				() => ProcessResultLearnRecipe(itemIcon, fdRemote),
				"$unlock_recipe_failed (remote)"
		);
	}

	/// <summary>
	/// Both outcomes refresh the window; on success ApplyLearnRecipe runs before the alert and
	/// sound.
	/// </summary>
	private void ProcessResultLearnRecipe(ItemIcon itemIcon, WsFallbackData result) {
		if (result.status) {
			MyPlayer.Get().ApplyLearnRecipe(itemIcon.pItem);
			RequestRefresh();
			ModalController.Get().Alert("$unlock_recipe", "$unlock_recipe_success");
			AudioController.Get().PlayUISound(UISoundCode.CRAFT_SUCCESS);
		} else {
			MyPlayer.Get().FallbackData(result);
			RequestRefresh();
		}
	}

	/// <summary>
	/// Drops the whole stack, since qty is the item's full quantity; a quantity of 0 returns before
	/// anything is sent.
	/// </summary>
	private async void OnClickDiscardItem(ItemIcon itemIcon) {
		Debug.Log("OnClickDiscardItem()");
		Debug.Log(itemIcon.pItem.item.core.name);

		int playerItemId = itemIcon.pItem.core.id;
		int qty = itemIcon.pItem.core.qty;
		if (qty == 0) {
			return;
		}

		// update state locally beforehand
		WsFallbackData fdLocal = MyPlayer.Get().DiscardItem(playerItemId, qty);
		WsHelper.AfterSend(
				fdLocal,
				() => ProcessResultDiscardItem(itemIcon, fdLocal),
				null,
				"$discarding_item_failed (local)"
		);
		if (!fdLocal.status) {
			// something is not available, stop here
			return;
		}

		// send action to server
		WsFallbackData fdRemote = await PlayerService.DiscardItem(playerItemId, qty);
		WsHelper.AfterSend(
				fdRemote,
				null,
				() => ProcessResultDiscardItem(itemIcon, fdRemote),
				"$discarding_item_failed (remote)"
		);
	}

	/// <summary>
	/// The icon is destroyed only on success, while FallbackData receives the result in both cases.
	/// </summary>
	private void ProcessResultDiscardItem(ItemIcon itemIcon, WsFallbackData result) {
		if (result.status) {
			itemIcon.gameObject.SafeDestroy();
		}
		MyPlayer.Get().FallbackData(result);
	}

	private void OnClickCancelMenu(ItemIcon itemIcon) {
		itemIcon.tooltipHandler.HideTooltip();
	}

	/// <summary>
	/// flag is the toggle's new value and goes straight to the list.
	/// </summary>
	private void OnToggleEquipped(bool flag) {
		Debug.Log("OnToggleEquipped(" + flag + ") (toggleEquipped.selected=" + toggleEquipped.selected.Get() + ")");
		itemList.ShowEquipped(flag);
	}
}
