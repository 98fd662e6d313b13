/*
 * Shows one trade participant: name, outfit sprite and a translated status built from the ready
 * and agreed flags, all redrawn on each refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class TradePlayer : StereoBehaviour
{
    [SerializeField] TextMeshProUGUI txCharname;
    [SerializeField] TextMeshProUGUI txStatus;
    [SerializeField] SpriteController sprCtrl;
    DBPlayer player;
    bool ready;
    bool agreed;

    public void SetPlayer(DBPlayer player)
    {
        this.player = player;
        // A newly set player starts neither ready nor agreed.
        SetReady(false);
        SetAgreed(false);
        RequestRefresh();
    }

    public void SetReady(bool flag)
    {
        ready = flag;
        RequestRefresh();
    }

    public bool IsReady()
    {
        return ready;
    }
    
    public void SetAgreed(bool flag)
    {
        agreed = flag;
        RequestRefresh();
    }

    public bool IsAgreed()
    {
        return agreed;
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        if (player == null) return;
        txCharname.text = player.charname;

        // Agreed outranks ready, which outranks the default; e.g. both flags set gives the key
        // "$trade_status_agreed".
        string status = "thinking";
        if (ready) status = "ready";
        if (agreed) status = "agreed";
        txStatus.text = Translator.Translate("$trade_status_" + status);

        sprCtrl.SetupOutfitUnit(player, null);
        sprCtrl.SetIdle(true);
    }
}
