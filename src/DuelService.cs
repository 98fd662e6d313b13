/*
 * Sends duel invites and answers incoming ones. A failed invite shows an alert. An invite push
 * opens a confirm dialog, and the player's answer is sent back with the pushed player id.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Duel invites between two players on a map; the battle itself starts with a "battle.start" push
/// to the inviter. Routes are "duel.*".
/// </summary>
public static class DuelService {

    /// <summary>
    /// Fire-and-forget: callers get no result, and failures surface only as an alert.
    /// </summary>
    public static async void SendDuelInvite(Player player) {
        var result = await Client.Get().Request<WsGenericData>("duel.invite", new { player_id = player.core.id });
        if (!result.status) {
            ModalController.Get().Alert("$duel_invite_failed", result.error);
        }
    }

    #region PUSH

    public static void OnPush(string action, JToken data) {
        switch (action) {
            // The pushed player_id is sent back unchanged in the response.
            case "invite": OnInvite((int)data["player_id"], (string)data["name"]); break;
            case "declined": ModalController.Get().Alert("$duel_invited", "$duel_invite_declined"); break;
        }
    }

    static void OnInvite(int player_id, string name) {
        ModalController.Get().Confirm("$duel_invited", "$duel_invited_description@" + name, null, null, async (bool accept, Modal modal) => {
            var result = await Client.Get().Request<WsStartBattleData>("duel.inviteResponse", new { player_id, accept });
            if (!result.status) {
                ModalController.Get().Alert("$duel_invited", "$duel_accept_failed");
            } else if (accept) {
                BattleService.JoinBattle(result.battle_id);
            }
        });
    }

    #endregion
}
