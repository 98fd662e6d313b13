/*
 * Purchases page that lists each owned outfit bought with tokens, newest first, and offers a token
 * refund costing 500 gold per such outfit. SetList rebuilds the rows and the refund button state
 * from the player's outfits. It runs on Awake, on enable and after a successful refund. A refund
 * asks for confirmation, checks gold and sends the request. On success it updates the player's
 * outfits and tokens before rebuilding.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PurchasesContent : SettingsContent
{
    [SerializeField] GameObject goTable;
    [SerializeField] Button btnRefund;
    [SerializeField] GameObject prefabEntry;

    MyPlayer player;
    List<PurchaseEntry> entries = new List<PurchaseEntry>();
    int refundCost;

    void Awake()
    {
        player = MyPlayer.Get();
        btnRefund.onClick.AddListener(OnRefundClick);
        
        SetList();
    }

    public override void OnEnable()
    {
        Debug.Log("PURCHASE ENABLE");
        RequestTranslate();
        SetList();
    }

    void SetList()
    {
        goTable.Empty();
        entries.Clear();
        // The cost counts every token-bought outfit, including those AddEntry later skips for
        // gender.
        var list = player.outfits.FindAll(x=>x.outfit.price_token > 0);
        UpdateRefund(list);

        // The sort is descending by core.id, so an id of 42 lists before 17.
        list.Sort((a,b) => b.core.id - a.core.id);
        list.ForEach(AddEntry);            
    }

    void UpdateRefund(List<PlayerOutfit> list)
    {
        refundCost = list.Count * 500;
        btnRefund.interactable = refundCost > 0;
    }

    void AddEntry(PlayerOutfit pOutfit)
    {
        // A genderLocked of 0 shows the outfit for any body; any other value must equal the
        // player's body.
        if (pOutfit.outfit.genderLocked != 0 && 
            pOutfit.outfit.genderLocked != player.core.body)
            return;

        var obj = UIX.Add(prefabEntry, goTable, true);
        var entry = obj.GetComponent<PurchaseEntry>();
        entry.SetEntry(pOutfit);
        entries.Add(entry);
    }

    async void OnRefundClick()
    {
        int gold = player.GetGold();
        // The cost is recomputed from the current outfits. For example, 3 outfits give 1500,
        // formatted "1,500" and appended after "@" to the description key.
        int refundCost = player.outfits.FindAll(x=>x.outfit.price_token > 0).Count * 500;
        var strCost = refundCost.ToString("#,##0");

        var confirm = await ModalController.Get().WaitConfirm("$refund_tokens", "$refund_tokens_description@"+strCost, null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION);

        if (!confirm)
            return;

        // Gold is compared only after the player confirms.
        if (gold < refundCost)
        {
            ModalController.Get().Alert("$refund_tokens", "$not_enough_gold", null, null);
            return;
        }

        WsHelper.BeforeSend("$refunding_tokens...");
        var result = await CashShopService.RefundTokens();

        await WsHelper.AfterSend(result, () => {
            ProcessRefundResult(result);
        }, "$refund_tokens_failed (remote)");
    }

    void ProcessRefundResult(WsFallbackData result)
    {
        MyPlayer player = MyPlayer.Get();
        if (result.status)
        {
            player.RefundOutfits();
            player.core.alpha_tokens = result.alpha_tokens.Value;
            SetList();
        }
        else
            player.FallbackData(result);
        // The overlay is hidden on both the success and the failure path.
        CanvasController.Overlay().HideOverlay();
    }

    public override void Update()
    {
        base.Update();
        // Every entry requests a refresh each frame.
        entries.ForEach((entry) => {
            entry.RefreshPosition();
        });
    }
}
