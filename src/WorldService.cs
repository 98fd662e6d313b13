/*
 * Sends requests on the "world." routes through Client.Get() and turns the server's world pushes
 * into calls on the loaded MapController, on MyPlayer and on the canvas's BroadcastController.
 * Each request method passes its action name and an anonymous payload to Request, which adds the
 * route prefix and returns the reply task typed as one of the nested reply classes. OnPush works
 * in the other direction: it switches on the pushed action, converts the JToken into the type each
 * case needs and calls the matching map or player method. The class has no fields, so each push
 * acts on whatever MapController.Get() returns when it arrives.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Requests on the map the player is in (what is on it, moving, portals, gathering, fast travel), and
/// the pushes of what others do there. Routes are "world.*".
/// </summary>
public static class WorldService {

    #region replies

    public class PlayersData : WsGenericData {
        public List<Player> players;
        public List<string> global;
    }

    /// <summary>
    /// Reply to loadMonsters: the monsters on the map, along with a level range given as level_min
    /// and level_max.
    /// </summary>
    public class MonstersData : WsGenericData {
        public int level_min;
        public int level_max;
        public List<DefMapMonster> monsters;
    }

    public class NPCsData : WsGenericData {
        public List<DBNPC> npcs;
    }

    public class ResourcesData : WsGenericData {
        public List<PackMapResource> resources;
    }

    public class PortalsData : WsGenericData {
        public List<DefPortal> portals;
    }

    public class PositionData : WsGenericData {
        public int map_id;
        public Vector3Int cell;
    }

    /// <summary>
    /// redirect is "select_avatar" (with dungeon_spawns) or "leave_dungeon"; action "battle" comes
    /// with the battle id in id.
    /// </summary>
    public class CheckPositionData : WsGenericData {
        public InstanceProgress instance_progress;
        public string redirect;
        public List<DungeonSpawn> dungeon_spawns;
        public string action;
        public string id;
    }

    #endregion

    /// <summary>
    /// Builds the full route from the action, so LoadPortals asks for "world.loadPortals"; the load
    /// requests leave data null.
    /// </summary>
    static Task<T> Request<T>(string action, object data = null) {
        return Client.Get().Request<T>("world." + action, data);
    }

    public static void UnsetData() {
    }

    #region MAP

    public static Task<PositionData> GetPosition() {
        return Request<PositionData>("getPosition");
    }

    public static Task<PlayersData> LoadPlayers() {
        return Request<PlayersData>("loadPlayers");
    }

    public static Task<MonstersData> LoadMonsters() {
        return Request<MonstersData>("loadMonsters");
    }

    public static Task<NPCsData> LoadNPCs() {
        return Request<NPCsData>("loadNPCs");
    }

    public static Task<ResourcesData> LoadResources() {
        return Request<ResourcesData>("loadResources");
    }

    public static Task<PortalsData> LoadPortals() {
        return Request<PortalsData>("loadPortals");
    }

    /// <summary>
    /// The reply is requested as WsGenericData but returned as a plain Task, so callers can await
    /// completion without reading its status.
    /// </summary>
    public static Task MapMapping(int map_id, List<string> dictFloor, List<string> dictOvers, List<string> dictProps, List<string> cells, string rgbColor) {
        return Request<WsGenericData>("mapMapping", new { map_id, dictFloor, dictOvers, dictProps, cells, rgbColor });
    }

    #endregion

    #region MOVEMENT

    /// <summary>
    /// The returned task is discarded, so the caller continues at once and nothing reads the reply;
    /// MovementEnded works the same way.
    /// </summary>
    public static void MovementStarted(Vector3Int source, Vector3Int target) {
        Request<WsGenericData>("movementStarted", new { source, target });
    }

    public static void MovementEnded(Vector3Int cell, string facing) {
        Request<WsGenericData>("movementEnded", new { cell, facing });
    }

    /// <summary>
    /// type is "portal" or "monster", id the portal's or the monster's.
    /// </summary>
    public static Task<CheckPositionData> CheckPosition(string type, string id, int avatar_id, int player_unit_id, bool leave_dungeon, bool story_mode) {
        // The anonymous payload takes its property names from the parameters; the reply's
        // redirect, action and id tell the caller what follows.
        return Request<CheckPositionData>("checkPosition", new { type, id, avatar_id, player_unit_id, leave_dungeon, story_mode });
    }

    /// <summary>
    /// Typed as WsFallbackData, whose extra fields can carry the server's copies for undoing a
    /// locally applied change; UseFastTravel reads only the base reply.
    /// </summary>
    public static Task<WsFallbackData> ActivateFastTravel(int map_id) {
        return Request<WsFallbackData>("activateFastTravel", new { map_id });
    }

    public static Task<WsGenericData> UseFastTravel(int map_id) {
        return Request<WsGenericData>("useFastTravel", new { map_id });
    }

    public static Task<WsFallbackData> GatherResource(int map_resource_id) {
        return Request<WsFallbackData>("gatherResource", new { map_resource_id });
    }

    #endregion

    #region PUSH

    /// <summary>
    /// Entry point for world pushes: action picks the case and data is that event's JSON. An action
    /// with no case does nothing, and each case casts the fields it reads.
    /// </summary>
    public static void OnPush(string action, JToken data) {
        // Fetched once per push; most cases use ?. and do nothing while no map is loaded, but
        // gatherDone, warp, broadcast and alert do not go through the map.
        MapController map = MapController.Get();
        switch (action) {
            case "playerEnter":
                Player player = new Player();
                player.CreateFromJson(data);
                map?.SpawnPlayer(player, true);
                break;
            case "playerLeave": map?.DespawnPlayer(data); break;
            case "playerMove":
                WsMovement m = data.ToClass<WsMovement>();
                map?.GetPlayerById(m.id)?.OnMovementStart(m.source, m.target);
                break;
            case "playerStop":
                // stopped is null when no map is loaded or no player has this id, and both sprite
                // calls are then skipped; the cell is set before the facing.
                Player stopped = map?.GetPlayerById((int)data["id"]);
                stopped?.sprCtrl.SetByCell(data["cell"].ToClass<Vector3Int>());
                stopped?.sprCtrl.SetFacing((string)data["facing"], true);
                break;
            case "playerCore": map?.UpdatePlayerCore(data.ToClass<DBPlayer>()); break;
            case "monsterSpawn": map?.SpawnMonster(data.ToClass<DefMapMonster>(), true); break;
            case "monsterDespawn": map?.DespawnMonster(data); break;
            case "monsterMove":
                WsMovementMonster mm = data.ToClass<WsMovementMonster>();
                if (map == null) break;
                map.MoveMonster(mm.id, mm.source, mm.target);
                // The monster is looked up by core.id so the aggro area sent with the move can be
                // stored; if none matches, the aggro tiles are still refreshed.
                MapMonster monster = map.monsters.Find(x => x.core.id == mm.id);
                if (monster != null) {
                    monster.aggroArea = mm.aggro;
                }
                map.UpdateAggroTiles();
                break;
            case "resourceEmpty": map?.EmptyResource((int)data["id"]); break;
            case "resourceRespawn": map?.RespawnResource(data.ToClass<DefMapResource>()); break;
            case "gatherStart": map?.SetGathering((int)data["player_id"], (int)data["map_resource_id"]); break;
            case "gatherCancel": map?.CancelGathering((int)data["player_id"], (int)data["map_resource_id"]); break;
            case "gatherDone":
                // Updates MyPlayer directly, so it runs with or without a map; the profession is
                // replaced only when the push includes one.
                MyPlayer.Get().CompleteGathering((int)data["map_resource_id"], data["addedItems"].ToClass<List<PlayerThingAmount>>());
                if (data["profession"] != null) {
                    MyPlayer.Get().UpdateProfession(data["profession"].ToClass<DefPlayerProfession>());
                }
                break;
            case "portals": map?.TogglePortals(data["ids"].ToClass<List<string>>(), (bool)data["flag"]); break;
            case "warp": Warp(data); break;
            case "broadcast": Broadcast()?.ShowBroadcast((string)data["message"]); break;
            case "alert":
                string alert = (string)data["alert"];
                // A missing or null alert clears the shown alert, and any other text replaces it;
                // both do nothing when Broadcast() finds no controller.
                if (alert == null) {
                    Broadcast()?.UnsetAlert();
                } else {
                    Broadcast()?.SetAlert(alert);
                }
                break;
        }
    }

    /// <summary>
    /// mode is "expired" when a dungeon ran out of time.
    /// </summary>
    static async void Warp(JToken data) {
        // async void: OnPush returns once this reaches its first await, and for an expired dungeon
        // the warp waits until the ShowMainStatus task completes.
        string mode = (string)data["mode"];
        if (mode == "expired") {
            await CanvasController.Overlay().ShowMainStatus("$dungeon_expired", "$dungeon_expired_description");
        }
        MyPlayer.Get().WarpPlayer((int)data["map_id"], data["cell"].ToClass<Vector3Int>(), mode);
    }

    /// <summary>
    /// includeInactive is true, so a disabled controller is still found; the result is null when
    /// there is no canvas or it has no BroadcastController, which the ?. calls in OnPush allow for.
    /// </summary>
    static BroadcastController Broadcast() {
        return CanvasController.Get()?.GetComponentInChildren<BroadcastController>(true);
    }

    #endregion
}
