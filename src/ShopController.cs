/*
 * Runs an NPC shop window. Opening it with an NPC id fills a player inventory list on one side and
 * the NPC's stock list on the other, and a click or drop on either list starts a sale or a
 * purchase. Each trade is applied to the local player data first and refreshes the window; only
 * then is it sent to the server with the same NPC id. A failed server reply is handed back to the
 * player data and both lists are reloaded. npc_id is the state they share: OpenWindow sets it and
 * CloseWindow resets it to 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ShopController : StereoBehaviour, IClosableWindow {

    [SerializeField] ItemList playerItemList;
    [SerializeField] ShopList shopList;

    [SerializeField] Button btnBack;
    [SerializeField] GameObject goListResources;
    [SerializeField] List<ResourceBox> rBoxes = new List<ResourceBox>();

    int npc_id;

    public override string GetLogKey() {
        return "ShopController";
    }

    void Start() {
        btnBack.onClick.AddListener(()=> {
            CloseWindow();
        });
    }

    public void OpenWindow() {
    }

    /// <summary>
    /// Stores the NPC id before SetData runs, because SetShopSide loads the stock list from it.
    /// </summary>
    public void OpenWindow(int npc_id) {
        this.npc_id = npc_id;
        transform.MoveToFront();
        gameObject.ForceShowNormal();

        UIX.EnableCommands();
        UIX.AddWindowStack(this);
        AudioController.Get().PlayUISound(UISoundCode.PANEL_OPEN);
        SetData();
    }

    GameObject IClosableWindow.gameObject { get=> base.gameObject; }


    /// <summary>
    /// Returns whatever RemoveWindowStack reports after the panel is hidden.
    /// </summary>
    public bool CloseWindow() {
        npc_id = 0;
        gameObject.TryHide();

        UIX.DisableCommands();
        AudioController.Get().PlayUISound(UISoundCode.PANEL_CLOSE);
        return UIX.RemoveWindowStack(this);
    }

    void SetData() {

        SetPlayerSide();
        SetShopSide();
        RequestRefresh();

    }

    void SetPlayerSide() {

        playerItemList.Empty();
        // A quantity of -1 makes ClickSellItem ask the player how many to sell.
        playerItemList.SetOnClickEntry((entry)=>ClickSellItem(entry, -1));
        playerItemList.SetOnDropEntry((entry)=>ClickSellItem(entry, -1));

        playerItemList.ShowEquipped(false);
        playerItemList.ShowBound(true);
        playerItemList.ShowQuestItems(false);
        playerItemList.SetPlayerItems(MyPlayer.Get().items);

    }

    void SetShopSide() {

        shopList.Empty();
        shopList.SetOnClickEntry((entry)=>ClickBuyItem(entry));
        shopList.SetOnDropEntry((entry)=>ClickBuyItem(entry));
        shopList.LoadNPC(npc_id);

    }

    protected override void OnRefreshRequested(List<int> types) {

        rBoxes.ForEach(rbox => {
            rbox.RequestRefresh();
        });

        playerItemList.RequestRefresh();

    }

    /// <summary>
    /// When qty is -1 the quantity comes from the sell modal; cancelling it or choosing 0 ends the
    /// sale with nothing changed.
    /// </summary>
    async void ClickSellItem(ItemListEntry entry, int qty) {

        if (qty == -1) {

            Modal m = await ModalController.Get().WaitShopSell(entry.pItemBase, entry.amount);
            if (!m.result || m.numValue == 0)
                return;
            qty = m.numValue;
        
        }

        int player_item_id = entry.id;

        WsFallbackData result = MyPlayer.Get().SellItem(player_item_id, qty);

        result.AfterSend(()=> {
            RequestRefresh();
        }, null, "$selling_item_failed (local)");

        // The server call is skipped when the local sale fails; on success the server is sent
        // result.ivalue as the quantity.
        if (!result.status) 
            return;
    
        WsFallbackData remote = await PlayerService.SellItem(npc_id, player_item_id, result.ivalue);

        remote.AfterSend(()=> {
            SellItemDone(remote);
        }, "$selling_item_failed (remote)");


    }

    void SellItemDone(WsFallbackData result) {
        
        if (!result.status) {
            ProcessFailure(result);
            return;
        }

    }

    async void ClickBuyItem(ShopItemEntry itemRow) {
        
        if (!itemRow.canBuy)
            return;

        Modal m = await ModalController.Get().WaitShopBuy(itemRow.sItem);

        if (!m.result || m.numValue == 0)
            return;

        int qty = m.numValue;
        int item_id = itemRow.sItem.item.core.id;

        AddItemResult nResult = MyPlayer.Get().BuyItem(item_id, qty);

        WsFallbackData result = new WsFallbackData {
            status = nResult.status,
            error = nResult.error
        };

        // Stock on the shown entry drops as soon as the local purchase succeeds, before the server
        // answers.
        if (result.status)
            itemRow.RemoveStock(qty);

        result.AfterSend(()=> {
            RequestRefresh();
        }, null, "$buying_item_failed (local)");

        if (!result.status)
            return;
        
        // The tempIds from the local purchase go with the request, and BuyItemDone passes the
        // returned resolvedIds to ResolveTempPlayerItems.
        WsFallbackData remote = await PlayerService.BuyItem(npc_id, item_id, qty, nResult.tempIds);

        remote.AfterSend(()=> {
            BuyItemDone(remote);
        }, "$buying_item_failed (remote)");

    }

    void BuyItemDone(WsFallbackData result) {

        if(!result.status) {
            ProcessFailure(result);
            return;
        }

        Client.DB.ResolveTempPlayerItems(result.resolvedIds);

    }

    /// <summary>
    /// Hands the failed reply to the player data, then rebuilds both lists so the shown items and
    /// stock match it again.
    /// </summary>
    void ProcessFailure(WsFallbackData result) {
        MyPlayer.Get().FallbackData(result);
        SetData();
    }

}
