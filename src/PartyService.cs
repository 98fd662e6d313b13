/*
 * Holds the client's view of the local player's party and sends party requests. Every request is
 * routed as "party.<action>" through Client. partyData and inParty are replaced by the "data" push
 * and cleared by UnsetData, and the two always change together, so inParty is false exactly when
 * partyData is null. Invite and battle pushes open confirm modals, and the answers go back as
 * requests. The leave and kick calls return their tasks so the caller can handle failures, while
 * SendPartyInvite reports its own failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class WsMapPartyData
{
    public int leader_id;
    public List<PackPartyPlayer> players;
}

public class PackPartyPlayer
{
	public DBPlayer core;
	public string status;
	public Player.FlagsData flags;
}

/// <summary>
/// The party of the player on the map. Routes are "party.*"; a "party.data" push with null data
/// means the player is no longer in a party.
/// </summary>
public static class PartyService
{
    /// <summary>
    /// Stays null whenever the player is not in a party.
    /// </summary>
    public static WsMapPartyData partyData;
    public static bool inParty;

    static Task<T> Request<T>(string action, object data = null) {
        return Client.Get().Request<T>("party." + action, data);
    }

    public static void UnsetData() {
        partyData = null;
        inParty = false;
    }

    /// <summary>
    /// This is async void, so callers cannot await it. A failure becomes an alert whose key carries
    /// the invitee's name and the server error, each joined with '@'.
    /// </summary>
    public static async void SendPartyInvite(Player player) {
        var result = await Request<WsGenericData>("invite", new { player_id = player.core.id });
        if (!result.status) {
            ModalController.Get().Alert("$party_invited", "$party_invite_failed@" + player.core.name + "@" + result.error);
        }
    }

    public static Task<WsGenericData> SendLeaveParty() {
        return Request<WsGenericData>("leave");
    }

    public static Task<WsGenericData> SendKickPlayer(int player_id) {
        return Request<WsGenericData>("kick", new { player_id });
    }

    #region PUSH

    public static void OnPush(string action, JToken data) {
        switch (action) {
            case "data":
                // An explicit JSON null is checked before deserializing, so it becomes "no party"
                // instead of a parse attempt.
                partyData = data.Type == JTokenType.Null ? null : data.ToClass<WsMapPartyData>();
                inParty = partyData != null;
                if (inParty) {
                    // The null-conditional call still updates the stored state when the party
                    // panel does not exist yet.
                    CanvasController.Party()?.SetupPartyMap();
                } else {
                    CanvasController.Party()?.Leave();
                }
                break;
            // Actions without a case fall through the switch and are ignored.
            case "invite": OnInvite((int)data["player_id"], (string)data["name"]); break;
            case "declined": ModalController.Get().Alert("$party_invited", "$party_invite_declined@" + (string)data["name"]); break;
            case "battle": OnBattle((string)data["battle_id"], (string)data["name"]); break;
        }
    }

    static void OnInvite(int player_id, string name) {
        ModalController.Get().Confirm("$party_invited", "$party_invited_description@" + name, null, null, async (bool accept, Modal modal) => {
            // The response is sent both for accept and for decline. OnBattle differs: it sends
            // nothing when the player declines.
            var result = await Request<WsGenericData>("inviteResponse", new { player_id, accept });
            if (!result.status) {
                ModalController.Get().Alert("$party_join_failed", result.error);
            }
        });
    }

    /// <summary>
    /// A party member started a battle nearby; joining it is asked for first.
    /// </summary>
    static void OnBattle(string battle_id, string name) {
        ModalController.Get().Confirm("$party_battle_invite", "$party_battle_invite_description@" + name, null, null, async (bool accept, Modal modal) => {
            if (!accept) return;
            var result = await Request<WsGenericData>("joinBattle", new { battle_id });
            if (!result.status) {
                ModalController.Get().Alert("$party_battle_invite", result.error);
                return;
            }
            // The battle is joined locally only after the server has accepted the joinBattle
            // request.
            BattleService.JoinBattle(battle_id);
        });
    }

    #endregion
}
