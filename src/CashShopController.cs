/*
 * Runs the cash shop window. Outfit definitions are loaded from CashShopService once, into oItems,
 * and the section tabs and content panels show them by section. Buy, equip, unequip and on-top
 * requests go to the service, and good results are written to MyPlayer before the active content
 * panel is updated. OpenWindow loads the list when it is empty and then forces the last section to
 * be selected again. CloseWindow clears every content panel, which is why that forced selection is
 * needed to rebuild them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CashShopController : ImprovedMonoBehavior, IClosableWindow
{
	[SerializeField]
	private List<OutfitSection> sections = new List<OutfitSection>();
	[SerializeField]
	private List<OutfitContent> contents = new List<OutfitContent>();
	[SerializeField]
	private ResourceBox rTokens;
	[SerializeField]
	private Button btnBack;
	[SerializeField]
	private GameObject goLoading;
	/// <summary>
	/// Null until a section is first opened; OpenSection turns null into HEAD, so the first opening
	/// shows HEAD.
	/// </summary>
	private OutfitSectionCode? lastSection;
	/// <summary>
	/// Cache of every outfit definition, shared with the content panels through GetOutfits. An
	/// empty cache is what makes OpenWindow load, so an empty server list is requested again on
	/// each opening.
	/// </summary>
	private List<OutfitItem> oItems = new List<OutfitItem>();
	private void Awake()
	{
		btnBack.onClick.AddListener(onCloseClick);
	}
	/// <summary>
	/// Appends to oItems without clearing it, so it relies on OpenWindow calling it only while the
	/// cache is empty.
	/// </summary>
	private async Task LoadOutfits()
	{
		WsLoadOutfitsData rsp = await CashShopService.LoadOutfits();
		foreach (DefOutfit def in rsp.list)
		{
			oItems.Add(new OutfitItem(def));
		}
		rTokens.RequestRefresh();
	}
	public async void OpenWindow()
	{
		transform.MoveToFront();
		gameObject.ForceShowNormal();
		UIX.EnableCommands();
		UIX.AddWindowStack(this);
		if(oItems.Count == 0)
		{
			// The loading indicator stays up while the request is awaited.
			goLoading.SetActive(true);
			await LoadOutfits();
			goLoading.SetActive(false);
		}
		// Runs after loading, so content panels that fetch their items through GetOutfits see the
		// filled cache.
		RefreshWindow();
	}
	public bool CloseWindow()
	{
		// Emptied panels refetch and recreate their entries on the next RefreshWindow.
		ClearContent();
		gameObject.TryHide();
		UIX.DisableCommands();
		return UIX.RemoveWindowStack(this);
	}
	/// <summary>
	/// Explicit interface member that returns this component's own GameObject.
	/// </summary>
	GameObject IClosableWindow.gameObject => base.gameObject;
	private void RefreshWindow()
	{
		rTokens.RequestRefresh();
		OpenSection(lastSection, true);
	}
	public List<OutfitItem> GetOutfits(OutfitSectionCode code)
	{
		// FindAll returns a new list, which OutfitContent keeps as its own cache for that section.
		return oItems.FindAll(oItem => oItem.core.section == code);
	}
	/// <summary>
	/// With lastSection HEAD, OpenSection(HEAD) returns at once, but OpenSection(HEAD, true)
	/// selects again and rebuilds the HEAD panel.
	/// </summary>
	public void OpenSection(OutfitSectionCode? code, bool force = false)
	{
		if(!code.HasValue)
		{
			code = OutfitSectionCode.HEAD;
		}
		if(code == lastSection && !force)
		{
			return;
		}
		lastSection = code;
		sections.ForEach(x => x.SetSelected(x.code == code));
		// OutfitContent.SetSelected(true) also refreshes that panel's list, so this line draws the
		// chosen section.
		contents.ForEach(x => x.SetSelected(x.code == code));
	}
	private void ClearContent()
	{
		contents.ForEach(x => x.ClearContent());
	}
	#region UI Events
	private void onCloseClick()
	{
		CloseWindow();
	}
	/// <summary>
	/// Fire-and-forget: BeforeSend receives a message key, and the response then goes to
	/// WsHelper.AfterSend with ProcessBuyResult as the callback and a failure key.
	/// </summary>
	public async void BuyOutfit(OutfitItem oItem)
	{
		WsHelper.BeforeSend("$buying_outfit...");
		WsBuyOutfitData remote = await CashShopService.BuyOutfit(oItem);
		
		await WsHelper.AfterSend(remote, delegate {
			ProcessBuyResult(remote);
		}, "$buying_outfit_failed (remote)");
	}
	private void ProcessBuyResult(WsBuyOutfitData result)
	{
		// On success the server's outfit list and core replace the player's, the token box is
		// refreshed to show the new balance, and only active panels are updated. The overlay is
		// hidden whether or not the purchase succeeded.
		if(result.status)
		{
			MyPlayer player = MyPlayer.Get();
			player.SetOutfits(result.outfits);
			player.SetCore(result.core);
			rTokens.RequestRefresh();
			contents.ForEach(x => x.UpdateIfNeeded(false));
		}
		CanvasController.Overlay().HideOverlay();
	}
	public async void EquipOutfit(OutfitItem oItem)
	{
		Debug.Log("EquipOutfit("+oItem?.core?.code+")");
		WsHelper.BeforeSend("$equipping_outfit...");
		WsGenericData remote = await CashShopService.EquipOutfit(oItem);
		
		await WsHelper.AfterSend(remote, delegate {
			ProcessEquipResult(remote, oItem);
		}, "$equipping_outfit_failed (remote)");
	}
	private void ProcessEquipResult(WsGenericData result, OutfitItem oItem)
	{
		Debug.Log("ProcessEquipResult("+result.status+", "+oItem?.core?.code+")");
		MyPlayer player = MyPlayer.Get();
		// Local equip state changes only on a true status, and then the visible entries redraw
		// their frames.
		if(result.status)
		{
			player.EquipOutfit(oItem);
			contents.ForEach(x => x.UpdateIfNeeded(false));
		}
		CanvasController.Overlay().HideOverlay();
	}
	public async void UnequipOutfit(OutfitItem oItem)
	{
		WsHelper.BeforeSend("$unequipping_outfit...");
		WsGenericData remote = await CashShopService.UnequipOutfit(oItem);
		
		await WsHelper.AfterSend(remote, delegate {
			ProcessUnequipResult(remote, oItem);
		}, "$equipping_outfit_failed (remote)");
	}
	private void ProcessUnequipResult(WsGenericData result, OutfitItem oItem)
	{
		MyPlayer player = MyPlayer.Get();
		if(result.status)
		{
			player.UnequipOutfit(oItem);
			contents.ForEach(x => x.UpdateIfNeeded(false));
		}
		CanvasController.Overlay().HideOverlay();
	}
	/// <summary>
	/// Optimistic update: the change is applied locally and drawn before the request is sent. The
	/// value UpdateOutfitOnTop returns is kept so it can be restored. No BeforeSend overlay is
	/// shown for this request.
	/// </summary>
	public async Task SetOutfitOnTop(OutfitItem oItem, bool ontop)
	{
		MyPlayer player = MyPlayer.Get();
		bool flagBefore = player.UpdateOutfitOnTop(oItem, ontop);
		contents.ForEach(x => x.UpdateIfNeeded(false));
		WsGenericData remote = await CashShopService.SetOutfitOnTop(oItem, ontop);
		
		await WsHelper.AfterSend(remote, delegate {
			ProcessSetOnTopResult(remote, oItem, flagBefore);
		}, "$setting_outfit_ontop_failed (remote)");
	}
	private void ProcessSetOnTopResult(WsGenericData result, OutfitItem oItem, bool flagBefore)
	{
		// On failure the kept value is written back and the panels are redrawn, so the toggle
		// matches the server again.
		if(!result.status)
		{
			MyPlayer.Get().UpdateOutfitOnTop(oItem, flagBefore);
			contents.ForEach(x => x.UpdateIfNeeded(false));
		}
	}
	#endregion
}
