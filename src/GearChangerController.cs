/*
 * Runs the window for changing the gear in one slot of a unit. SetItemsForSlot stores the slot and
 * unit, fills the equipped tooltip, hides the comparison tooltip, builds grids of candidate items
 * grouped by required level from highest down, then opens the window. Hovering an entry compares
 * it with the slot's current item, and clicking it equips that item. Equip and unequip first apply
 * the change locally and send the server request only if that succeeds; a processed result closes
 * the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GearChangerController : StereoBehaviour, IClosableWindow
{
	[SerializeField] private ItemTooltip equippedTooltip;
	[SerializeField] private ItemTooltip selectedTooltip;
	[SerializeField] private ItemList itemList;
	[SerializeField] private GameObject goItemList;
	[SerializeField] private GameObject goClose;
	/// <summary>
	/// When set, items whose equipped flag is on are left out of the level groups and shown in one
	/// extra block at the end.
	/// </summary>
	[SerializeField] private bool splitUnequipped;
	[SerializeField] private Overlay overlay;
	private GearSlotMini gearSlot;
	private List<GearChangerBlock> blocks = new List<GearChangerBlock>();
	private PlayerUnit pUnit;

	public override string GetLogKey()
	{
		return "GearChangeController";
	}

	private void Start()
	{
		goClose.GetComponent<ClickPointer>().SetOnClick(OnCloseClick, false);
		overlay.SetOverlayText("");
	}

	public void OpenWindow()
	{
		gameObject.ForceShowFast();
		UIX.AddWindowStack(this);
	}

	public bool CloseWindow()
	{
		gameObject.TryHide();
		return UIX.RemoveWindowStack(this);
	}

	public void SetItemsForSlot(GearSlotMini gslot, PlayerUnit unit)
	{
		gearSlot = gslot;
		pUnit = unit;
		SetupEquipped();
		SetupSelected();
		SetupItems();
		OpenWindow();
		TutorialController.Trigger(TutxTrigger.OPEN_UNIT_GEARCHANGER);
	}

	private void SetupEquipped()
	{
		equippedTooltip.SetPlayerUnit(pUnit);
		if (gearSlot.pItem != null)
		{
			equippedTooltip.SetPlayerItem(gearSlot.pItem);
			equippedTooltip.SetAction("$unequip_item", "red", delegate
			{
				UnequipGear(gearSlot);
			});
		}
		else
		{
			equippedTooltip.EmptyGearSlot(gearSlot);
		}
		equippedTooltip.Show();
	}

	private void SetupSelected()
	{
		selectedTooltip.SetPlayerUnit(pUnit);
		selectedTooltip.Hide();
	}

	private void SetupItems()
	{
		goItemList.Empty();
		blocks.Clear();
		// Items the unit already wears are excluded below unless gConsumable is set on them.
		var unitItems = pUnit.gears.ConvertAll(eq => eq.pItem);
		var items = MyPlayer.Get().items.FindAll(delegate (PlayerItem x)
		{
			if (!x.item.MatchesSlot(gearSlot))
			{
				return false;
			}

			if (unitItems.Contains(x) && !x.gConsumable)
			{
				return false;
			}
			return true;
		});

		var available = items.FindAll(pItem =>
		{
			return !splitUnequipped || !pItem.equipped;
		});
		var levelList = available.ConvertAll(pItem =>
		{
			return pItem.item.core.required_level;
		}).Unique();
		levelList.SortDesc();
		levelList.ForEach(delegate (int reqlevel)
		{
			var list = available.FindAll(ai =>
			{
				return ai.item.core.required_level == reqlevel;
			});
			SetupBlock(reqlevel, list);
		});


		//EXTRA BLOCK FOR EQUIPPED ITEMS
		if (splitUnequipped)
		{
			var equippedItems = items.FindAll(pItem => pItem.equipped);
			if (equippedItems.Count > 0)
			{
				// -1 titles this block as equipped, and it is added after every level block.
				SetupBlock(-1, equippedItems);
			}
		}
	}

	private void SetupBlock(int reqlevel, List<PlayerItem> list)
	{
		var block = new GearChangerBlock(reqlevel, list);

		var itemList = block.GetItemList(goItemList);
		itemList.SetOnClickSound(UISoundCode.ITEM_EQUIP);
		itemList.SetDisplayAmount(PlayerItemAmountType.QTY);
		itemList.SetOnMouseEnterEntry(delegate (ItemListEntry entry)
		{
			selectedTooltip.SetPlayerItem(entry.pItemBase);
			// The comparison target is the slot's current item, or null when the slot is empty.
			selectedTooltip.CompareTo(gearSlot != null ? gearSlot.pItem?.item : null);
			selectedTooltip.Show();
			TutorialController.Trigger(TutxTrigger.OPEN_UNIT_GEARCHANGER_COMPARATION);
		});
		itemList.SetOnMouseExitEntry(delegate (ItemListEntry entry)
		{
			selectedTooltip.Hide();
		});
		itemList.SetOnClickEntry(delegate (ItemListEntry entry)
		{
			// Clicking an item that is already worn as gear does nothing.
			if (entry.pItemBase.pureGearEquipped)
			{
				return;
			}
			EquipGear(entry.pItemBase, gearSlot);
		});
		blocks.Add(block);
	}

	protected override void OnRefreshRequested(List<int> types)
	{
		blocks.ForEach(block =>
		{
			// GetItemList returns the list built in SetupBlock, so this only refreshes existing
			// grids.
			block.GetItemList(goItemList).RequestRefresh(0);
		});
	}

	private async void EquipGear(PlayerItem pItem, GearSlotMini gearSlot)
	{
		// Items that would become bound ask for confirmation first, and declining stops before any
		// change is made.
		if (pItem.willbound)
		{
			var doBind = await ModalController.Get().WaitConfirm("$equip_bind_confirm", "$equip_bind_confirm_message");
			if (!doBind)
			{
				return;
			}
		}

		var local = MyPlayer.Get().EquipGear(pUnit.core.id, gearSlot.itemSlot, pItem.core.id);
		// The local result goes through AfterSend's first callback argument and the remote one
		// through its second, and the remote call runs only if the local one succeeded.
		WsHelper.AfterSend(local, () =>
		{
			ProcessResult(local);
		}, null, "$equip_failed (local)");
		if (!local.status)
		{
			return;
		}

		var remote = await PlayerService.EquipGear(pUnit.core.id, gearSlot.itemSlot, pItem.core.id);
		WsHelper.AfterSend(remote, null, () =>
		{
			ProcessResult(remote);
		}, "$equip_failed (remote)");
	}

	private async void UnequipGear(GearSlotMini gSlot)
	{
		var local = MyPlayer.Get().UnequipGear(pUnit.core.id, gSlot);
		WsHelper.AfterSend(local, () =>
		{
			ProcessResult(local);
		}, null, "$unequip_item_failed (local)");
		if (!local.status)
		{
			return;
		}

		var remote = await PlayerService.UnequipGear(pUnit.core.id, gSlot.itemSlot);
		WsHelper.AfterSend(remote, null, () =>
		{
			ProcessResult(remote);
		}, "$unequip_item_failed (remote)");
	}

	private void OnCloseClick()
	{
		CloseWindow();
	}

	private void ProcessResult(WsFallbackData result)
	{
		// Every processed result, local or remote, also closes the window.
		CanvasController.Units().FallbackData(result);
		CloseWindow();
	}
}
