/*
 * Drives the two-sided trade window. StartTrade must run first, since it builds the pair of blocks
 * (mine, then the other player's) that every update and button check walks. Local actions change
 * the UI at once and then send the change through TradeService: dropping items, offering gold,
 * ready and agree. On a failed reply, both blocks and the inventory are restored from the trade
 * state the reply carries. Incoming updates arrive through UpdateItem, UpdateGold, SetReady,
 * SetAgreed and SetChanged, each routed to the block whose player id matches. Finish applies the
 * item results and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class TradeController : StereoBehaviour
{
    [SerializeField] ResourceBox boxGold;
    [SerializeField] ItemList inventoryList;
    [SerializeField] TradeBlock myBlock;
    [SerializeField] TradeBlock otherBlock;
    [SerializeField] Button btnReady;
    [SerializeField] Button btnAgree;
    [SerializeField] Button btnCancel;
    /// <summary>
    /// Holds myBlock and otherBlock; it stays null until StartTrade, so UpdateButtons and the
    /// update methods need StartTrade to have run.
    /// </summary>
    List<TradeBlock> blocks;
    string trade_id;
    DBPlayer other;
    /// <summary>
    /// Gold last sent from this side. AddPlayerGoldToTrade uses it to skip repeats, and
    /// UpdateButtons restores the input box from it once ready. OpenWindow resets it, and
    /// RollbackTradeData rebuilds it from the reply.
    /// </summary>
    int lastgold;

    public override string GetLogKey()
    {
        return "TradeController";
    }

    void Start()
    {
        btnReady.onClick.AddListener(OnClickReady);
        btnAgree.onClick.AddListener(OnClickAgree);
        btnCancel.onClick.AddListener(OnClickCancel);
        myBlock.inputGold.onValueChanged.AddListener(OnGoldChanged);
        myBlock.btnGold.onClick.AddListener(OnClickGold);
    }

    public void OpenWindow()
    {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        lastgold = 0;
        // The TRADE mode set here is cleared again in CloseWindow.
        Controls.Get().SetMode(ControlsMode.TRADE);
        // Raised after this window so the chat stays on top of it.
        CanvasController.Chat().transform.MoveToFront();
    }

    public void CloseWindow()
    {
        // Undoes OpenWindow: clears the inventory list, hides the window, drops floating panels
        // and leaves TRADE control mode.
        inventoryList.Empty();
        gameObject.TryHide();
        UIX.DisableCommands();
        FloatingPanel.RemoveAll();
        Controls.Get().UnsetMode(ControlsMode.TRADE);
    }

    public void UpdateButtons()
    {
        bool me_ready = myBlock.IsReady();
        btnReady.interactable = !me_ready;
        
        if (me_ready)
        {
            myBlock.btnGold.interactable = false;
            myBlock.inputGold.text = lastgold.ToString();
        }

        bool ready = blocks.All(block => block.IsReady());
        btnAgree.interactable = ready && !myBlock.IsAgreed();
        bool agreed = blocks.All(block => block.IsAgreed());
        btnCancel.interactable = !agreed;
    }

    // START
    public void StartTrade(string id, List<DBPlayer> players)
    {
        this.trade_id = id;

        myBlock.Empty();
        otherBlock.Empty();

        blocks = new List<TradeBlock>() { myBlock, otherBlock };

        DBPlayer me = players.Find(p => p.id == MyPlayer.ID());
        // The other party is the first listed player that is not me.
        other = players.Find(p => p != me);

        myBlock.SetPlayer(me, true);
        otherBlock.SetPlayer(other, false);

        // No gold is offered yet, so the gold display starts with no offset.
        boxGold.SetOffset(0);
        boxGold.RequestRefresh();

        SetupTradeable();
        UpdateButtons();
        UIX.CloseEverything();
        OpenWindow();
    }

    public void SetupTradeable()
    {
        inventoryList.Empty();
        // Equipped, bound and quest items are left out of the offerable list. Dropping an entry
        // from it calls OnItemDroppedAtTrade with the entry's item and amount.
        inventoryList.ShowEquipped(false);
        inventoryList.ShowBound(false);
        inventoryList.ShowQuestItems(false);
        inventoryList.SetOnDropEntry(entry =>
        {
            OnItemDroppedAtTrade(entry.pItemBase, entry.amount);
        });
        inventoryList.SetPlayerItems(MyPlayer.Get().items);
    }

    //
    // UPDATE
    //

    public void UpdateItem(int player_item_id, int player_id, int item_id, int amount)
    {
        // A player id matching the other block updates that block; any other id updates mine.
        TradeItemRow row = otherBlock.IsPlayer(player_id) ? otherBlock.UpsertItem(player_item_id, item_id, amount) : myBlock.UpsertItem(player_item_id, item_id, amount);
    }

    public void UpdateGold(int player_id, int amount)
    {
        // An id matching neither block changes nothing.
        blocks.ForEach(block =>
        {
            if (block.IsPlayer(player_id))
            {
                block.UpdateGold(amount);
            }
        });
    }

    public void SetReady(int player_id)
    {
        blocks.ForEach(block =>
        {
            if (block.IsPlayer(player_id))
            {
                block.SetReady(true);
            }
        });

        UpdateButtons();
    }

    public void SetAgreed(int player_id)
    {
        Debug.Log($"SetAgreed({player_id})");
        blocks.ForEach(block =>
        {
            if (block.IsPlayer(player_id))
            {
                block.SetAgreed(true);
            }
        });

        UpdateButtons();
    }

    public void SetChanged()
    {
        // Any change to the offer clears ready and agreed on both sides; the buttons are not
        // refreshed here.
        blocks.ForEach(block =>
        {
            block.SetReady(false);
            block.SetAgreed(false);
        });
    }

    // ADD & REMOVE ITEMS
    async void AddPlayerItemToTrade(PlayerItem pItem, int amount)
    {
        Debug.Log($"AddPlayerItemToTrade({pItem.item.core.name}, {amount})");

        // A zero amount is logged and nothing is sent.
        if (amount == 0)
        {
            Log("cant add pitem. amount is zero");
            return;
        }

        // The row and the inventory count change before the server answers. The server gets the
        // row's amount after the upsert, which is the total offered for that item rather than the
        // added step; e.g. 3 already offered plus 2 added sends 5.
        TradeItemRow row = myBlock.UpsertItem(pItem, amount, false);
        inventoryList.OffsetAmount(pItem, -amount);

        WsTradeData data = await TradeService.UpdateItem(trade_id, pItem, row.amount);

        if(data.status)
        {
            RequestRefresh();
            return;
        }

        // On failure, both sides and the inventory are rebuilt from the reply.
        RollbackTradeData("$trade_item_failed", data);
    }

    async void RemovePlayerItemFromTrade(PlayerItem pItem, int amount)
    {
        Debug.Log($"RemovePlayerItemFromTrade({pItem.item.core.name}, {amount})");
        // A negative upsert takes the amount back out of the row, and the inventory gets it back.
        TradeItemRow row = myBlock.UpsertItem(pItem, -amount, false);
        inventoryList.OffsetAmount(pItem, amount);
        // A null row is sent as amount zero.
        WsTradeData data = await TradeService.UpdateItem(trade_id, pItem, row != null ? row.amount : 0);

        if (data.status) return;

        RollbackTradeData("$trade_item_failed", data);
    }

    public async void AddPlayerGoldToTrade(int gold)
    {
        // The input is rewritten even when the value is unchanged, but a repeat of lastgold sends
        // nothing.
        myBlock.inputGold.text = gold.ToString();
        if (gold == lastgold) return;

        myBlock.btnGold.interactable = false;
        // The gold display shows the offered amount as taken. The server gets the absolute total,
        // not a difference.
        boxGold.SetOffset(-gold);
        lastgold = gold;

        WsTradeData data = await TradeService.UpdateGold(trade_id, gold);

        if (data.status) return;

        RollbackTradeData("$trade_gold_failed", data);
    }

    //
    // FINISH PROCESS
    //

    void RollbackTradeData(string title, WsTradeData result) {

        // Shows the error, then takes the reply's trade state as the current state for both
        // blocks.
        ModalController.Get().Alert(title, result.error);

        TradeState mystate = result.trade.Find(x => myBlock.IsPlayer(x.player_id));
        myBlock.RollbackTo(mystate);

        TradeState otherstate = result.trade.Find(x => otherBlock.IsPlayer(x.player_id));
        otherBlock.RollbackTo(otherstate);

        // Gold is carried as an item entry with item_id 0. With no such entry, lastgold becomes 0
        // and the gold display offset is cleared.
        lastgold = mystate.items.Find(x => x.item_id == 0)?.amount ?? 0;
        boxGold.SetOffset(-lastgold);

        SetupTradeable();

        // After the inventory list is rebuilt, each player item still offered in my block has its
        // amount removed again, so the list matches the restored offer.
        foreach ( KeyValuePair<int, int> entry in myBlock.GetResumeByPlayerItem() )
        {
            inventoryList.RemoveAmount(entry.Key, entry.Value);
        }
    }

    public void Finish(List<PlayerThingAmount> removedItems, List<PlayerThingAmount> addedItems)
    {
        // Results are shown before the window closes.
        ShowResult(removedItems, addedItems);
        CloseWindow();
    }

    public void ShowResult(List<PlayerThingAmount> removedItems, List<PlayerThingAmount> addedItems)
    {
        // Nothing is applied unless both lists are present; removals are processed before
        // additions.
        if((removedItems == null) || (addedItems == null)) { return; }

        MyPlayer.Get().ProcessRemovedItemsList(removedItems, showOnChat: true);
        MyPlayer.Get().ProcessResultList(addedItems, showOnChat: true);
    }

    //
    // REFRESH
    //

    protected override void OnRefreshRequested(List<int> types)
    {
    }

    //
    // HANDLERS
    //

    async void OnItemDroppedAtTrade(PlayerItem pItem, int qty)
    {
        // Once my side is ready, drops are ignored.
        if (myBlock.IsReady()) return;

        // For stacks above one the player picks an amount, and cancelling or picking zero aborts;
        // a single item moves without asking.
        if (qty > 1)
        {
            Modal modal = await ModalController.Get().WaitAmount(pItem, qty, "$trade_movein");
            if (!modal.result || modal.numValue == 0) return;
            qty = modal.numValue;
        }

        AddPlayerItemToTrade(pItem, qty);
    }

    public async void OnItemDroppedBack(int player_item_id, int qty)
    {
        Log("OnItemDroppedBack " + player_item_id + " x" + qty);
        if (myBlock.IsReady()) return;

        // The player item is looked up by its core id among my current items.
        PlayerItem pItem = MyPlayer.Get().items.Find(x => x.core.id == player_item_id);

        if (qty > 1)
        {
            Modal modal = await ModalController.Get().WaitAmount(pItem, qty, "$trade_moveout");
            if (!modal.result || modal.numValue == 0) return;
            qty = modal.numValue;
        }

        RemovePlayerItemFromTrade(pItem, qty);
    }

    void OnClickGold()
    {
        Debug.Log("OnClickGold()");
        int gold = MyPlayer.Get().GetGold();

        // An unparsable input counts as no limit and a negative one means all gold; otherwise the
        // offer is capped at what the player holds. With 500 gold, "200" gives 200, "800" gives
        // 500, and "-1" or "abc" gives 500.
        if (!Int32.TryParse(myBlock.inputGold.text, out var maxInput))
        {
            maxInput = Int32.MaxValue;
        }

        int value = Mathf.Min(maxInput, gold);

        if (maxInput < 0)
        { // All gold
            value = gold;
        }

        AddPlayerGoldToTrade(value);
    }

    void OnGoldChanged(string value)
    {
        Debug.Log($"OnGoldChanged() {value}");
        // Any edit re-enables the gold button that an offer or the ready state switched off.
        myBlock.btnGold.interactable = true;
    }

    async void OnClickReady()
    {
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION);
        // Ready is shown at once, and is undone with an alert if the server refuses.
        myBlock.SetReady(true);
        UpdateButtons();

        WsGenericData result = await TradeService.Ready(trade_id);
        if (result.status) return;

        myBlock.SetReady(false);
        UpdateButtons();
        ModalController.Get().Alert("$trade_ready_failed", result.error);
    }

    async void OnClickAgree()
    {
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION);
        // Agree is shown at once in the same way, and is reverted with an alert on refusal.
        myBlock.SetAgreed(true);
        UpdateButtons();

        WsGenericData result = await TradeService.Agree(trade_id);
        if (result.status) return;

        myBlock.SetAgreed(false);
        UpdateButtons();
        ModalController.Get().Alert("$trade_agree_failed", result.error);
    }

    async void OnClickCancel()
    {
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION);

        const string title = "$trade_cancel";
        const string content = "$trade_cancel_are_you_sure";

        // Nothing happens unless the player confirms.
        if (!await ModalController.Get().WaitConfirm(title, content, null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION))
            return;
        
        // The cancel request is not awaited; the window closes right away.
        TradeService.Cancel(trade_id);
        CloseWindow();
    }
}
