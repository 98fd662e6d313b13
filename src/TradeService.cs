/*
 * Sends trade requests under the "trade." prefix and turns pushed trade actions into calls on the
 * trade window and into alerts. Invite and the invite reply await their result and alert only on
 * failure. Cancel sends without waiting, and the other requests return the reply task to the
 * caller. Alert texts start with a "$" key and carry the name or error after "@" separators.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Trading between two players: the invite, each side's offer, ready, agree. Gold travels as an
/// entry with item_id 0. Routes are "trade.*".
/// </summary>
public static class TradeService {

    static Task<T> Request<T>(string action, object data) {
        return Client.Get().Request<T>("trade." + action, data);
    }

    /// <summary>
    /// async void: the caller cannot await it, and an exception from the request is not passed back
    /// to the caller.
    /// </summary>
    public static async void Invite(Player player) {
        var result = await Request<WsGenericData>("invite", new { player_id = player.core.id });
        if (!result.status) {
            // The message is the key, then "@" and the player's name, then "@" and the server's
            // error text.
            ModalController.Get().Alert("$trade_invited", "$trade_invite_failed@" + player.core.name + "@" + result.error);
        }
    }

    /// <summary>
    /// amount is the row's new total, not a change.
    /// </summary>
    public static Task<WsTradeData> UpdateItem(string trade_id, PlayerItem pItem, int amount) {
        // Both ids are sent: player_item_id from pItem.core.id and item_id from
        // pItem.core.item_id.
        return Request<WsTradeData>("updateItem", new { trade_id, player_item_id = pItem.core.id, item_id = pItem.core.item_id, amount });
    }

    public static Task<WsTradeData> UpdateGold(string trade_id, int gold) {
        return Request<WsTradeData>("updateGold", new { trade_id, gold });
    }

    public static Task<WsGenericData> Ready(string trade_id) {
        return Request<WsGenericData>("ready", new { trade_id });
    }

    public static Task<WsGenericData> Agree(string trade_id) {
        return Request<WsGenericData>("agree", new { trade_id });
    }

    public static void Cancel(string trade_id) {
        Request<WsGenericData>("cancel", new { trade_id });
    }

    #region PUSH

    public static void OnPush(string action, JToken data) {
        // The trade window is fetched before the switch, although invite and declined never use
        // it.
        TradeController trade = CanvasController.Trade();
        switch (action) {
            case "invite": OnInvite((int)data["player_id"], (string)data["name"]); break;
            case "declined": ModalController.Get().Alert("$trade_invited", "$trade_invite_declined@" + (string)data["name"]); break;
            // start passes the trade id and the players list converted to DBPlayer rows.
            case "start": trade.StartTrade((string)data["id"], data["players"].ToClass<List<DBPlayer>>()); break;
            case "item": trade.UpdateItem((int)data["player_item_id"], (int)data["player_id"], (int)data["item_id"], (int)data["amount"]); break;
            case "gold": trade.UpdateGold((int)data["player_id"], (int)data["amount"]); break;
            case "ready": trade.SetReady((int)data["player_id"]); break;
            case "agreed": trade.SetAgreed((int)data["player_id"]); break;
            case "changed": trade.SetChanged(); break;
            // finish hands over two lists, removed first and added second.
            case "finish": trade.Finish(data["removedItems"].ToClass<List<PlayerThingAmount>>(), data["addedItems"].ToClass<List<PlayerThingAmount>>()); break;
            case "cancel":
                // The window closes before the cancel alert shows.
                trade.CloseWindow();
                ModalController.Get().Alert("$trade_cancel", "$trade_cancelled");
                break;
        }
    }

    static void OnInvite(int player_id, string name) {
        // Whatever bool the callback receives is sent back as accept, so a decline is reported the
        // same way as an acceptance.
        ModalController.Get().Confirm("$trade_invited", "$trade_invited_description@" + name, null, null, async (bool accept, Modal modal) => {
            var result = await Request<WsGenericData>("inviteResponse", new { player_id, accept });
            // Only a failed reply shows an alert; nothing further happens here on success.
            if (!result.status) {
                ModalController.Get().Alert("$trade_invited", result.error);
            }
        });
    }

    #endregion
}
