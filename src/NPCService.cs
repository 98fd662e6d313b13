using System.Threading.Tasks;

/// <summary>
/// Requests to an NPC the player talks to. Routes are "npc.*".
/// </summary>
public static class NPCService {

    static Task<T> Request<T>(string action, object data) {
        return Client.Get().Request<T>("npc." + action, data);
    }

    public static Task<WsGetShopData> GetShopItems(int npc_id) {
        return Request<WsGetShopData>("getShopItems", new { npc_id });
    }

    public static Task<WsFallbackData> RestUnits(int npc_id) {
        return Request<WsFallbackData>("restUnits", new { npc_id });
    }

    /// <summary>
    /// The items of the script step, which the client already added.
    /// </summary>
    public static Task<WsFallbackData> PlayerItem(int npc_id, int step_id) {
        return Request<WsFallbackData>("playerItem", new { npc_id, step_id });
    }

    public static Task<WsStartBattleData> StartBattle(int npc_id, int step_id, int? quest_id) {
        return Request<WsStartBattleData>("startBattle", new { npc_id, step_id, quest_id });
    }
}
