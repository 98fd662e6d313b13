/*
 * Wraps the three arena requests, none of which sends a payload, and reacts to pushed actions:
 * "queue" updates the shown queue count and "match" moves the player into a battle.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// The PVP arena queue. Routes are "pvp.*".
/// </summary>
public static class PVPService {

    static Task<T> Request<T>(string action) {
        return Client.Get().Request<T>("pvp." + action);
    }

    public static Task<WsPVPPlayersData> GetPlayers() {
        return Request<WsPVPPlayersData>("getPlayers");
    }

    public static Task<WsPVPQueueData> JoinQueue() {
        return Request<WsPVPQueueData>("joinQueue");
    }

    public static Task<WsPVPQueueData> LeaveQueue() {
        return Request<WsPVPQueueData>("leaveQueue");
    }

    #region PUSH

    public static void OnPush(string action, JToken data) {
        switch (action) {
            case "queue": PVPArenaController.TrySetQtyNow((int)data["qnow"]); break;
            // On a match the client leaves its queue view first, then joins the battle whose id
            // the push carries.
            case "match":
                PVPArenaController.LeaveQueue();
                BattleService.JoinBattle((string)data["battle_id"]);
                break;
        }
    }

    #endregion
}
