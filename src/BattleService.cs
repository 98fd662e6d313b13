using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Requests and pushes of the battle the player is in. Routes are "battle.*".
/// </summary>
public static class BattleService {
    public static WsBattlePartyData partyData;

    static Task<T> Request<T>(string action, object data = null) {
        return Client.Get().Request<T>("battle." + action, data);
    }

    public static void UnsetData() {
        partyData = null;
    }

    /// <summary>
    /// The battle as it stands; from then on the server pushes the player its steps.
    /// </summary>
    public static Task<WsBattleData> LoadBattle() {
        return Request<WsBattleData>("load");
    }

    public static Task<WsGenericData> PlaceUnit(int unit_id, Vector3Int cell) {
        return Request<WsGenericData>("placeUnit", new { unit_id, cell });
    }

    public static Task<WsGenericData> UnplaceUnit(int unit_id) {
        return Request<WsGenericData>("unplaceUnit", new { unit_id });
    }

    public static Task<WsGenericData> EndPlacement() {
        return Request<WsGenericData>("endPlacement");
    }

    /// <summary>
    /// card_id is the battle card's id; picks are the ids of the cards a meta card was given.
    /// </summary>
    public static Task<WsGenericData> UseCard(int card_id, Vector3Int cell, List<int> picks) {
        return Request<WsGenericData>("useCard", new { card_id, cell, picks });
    }

    public static Task<WsGenericData> Discard(int card_id) {
        return Request<WsGenericData>("discard", new { card_id });
    }

    public static Task<WsGenericData> PassTurn(string facing) {
        return Request<WsGenericData>("passTurn", new { facing });
    }

    public static Task<WsGenericData> LeaveBattle() {
        return Request<WsGenericData>("leave");
    }

    public static Task<WsGenericData> SendRollAction(string roll_id, RollActionType action) {
        return Request<WsGenericData>("rollAction", new { roll_id, action });
    }

    public static Task<WsGenericData> AddCommentLog(string comment) {
        return Request<WsGenericData>("addCommentLog", new { comment });
    }

    /// <summary>
    /// A battle the player was put in from elsewhere: a duel, a PVP match, a party member's battle.
    /// </summary>
    public static async void JoinBattle(string battle_id) {
        await MyPlayer.Get().ShowJoiningBattleOverlay();
        MyPlayer.Get().GoBattle(battle_id);
    }

    #region PUSH

    /// <summary>
    /// The steps of the battle (placed, unplaced, turn, cards, action, end, roll, rollEnd) go to the
    /// battle scene, which plays them in order.
    /// </summary>
    public static void OnPush(string action, JToken data) {
        switch (action) {
            case "start": JoinBattle((string)data["battle_id"]); break;
            case "party":
                partyData = data.ToClass<WsBattlePartyData>();
                CanvasController.Party()?.SetupPartyBattle();
                break;
            default: BattleController.Get()?.OnPush(action, data); break;
        }
    }

    #endregion
}
