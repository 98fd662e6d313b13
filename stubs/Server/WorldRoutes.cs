// Game-server stand-in: routes world.* (the player's map and what is on it) and its pushes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

// The world's data is ServerData/world.json (portals, monster groups, resource nodes) and, for the
// NPCs, ServerData/npcs.json. What changes is kept here: who is shown on which map, who is on a
// walk, which monster groups are away (in a battle, until they respawn), which nodes are gathered or
// being gathered.
public static class WorldRoutes {
    static JObject world;
    static readonly Dictionary<Account, int> present = new Dictionary<Account, int>();
    static readonly Dictionary<Account, (int map_id, JToken source, JToken target, DateTime start)> walks = new Dictionary<Account, (int, JToken, JToken, DateTime)>();
    static readonly HashSet<string> awayMonsters = new HashSet<string>();
    static readonly HashSet<int> gathered = new HashSet<int>();
    static readonly Dictionary<int, Account> gathering = new Dictionary<int, Account>();
    static bool watching;

    const int aggroRange = 3;
    // A gather gives the profession what a craft at multiplier 1 does (PanelRoutes.CraftRecipe).
    const int gatherExperience = 10;

    static JObject World => world ??= (JObject)GameServer.ReadData("world.json");

    #region map

    // Where the server has the player: {map_id, cell}.
    [Route("world.getPosition")]
    static JObject GetPosition(Session session, JObject data) {
        JObject core = session.account.core;
        return GameServer.Ok(new { map_id = core["current_map"], cell = core["current_cell"] });
    }

    // The others shown on the player's map, and the names online. Loading them is when the player
    // shows up on the map for the others.
    [Route("world.loadPlayers")]
    static JObject LoadPlayers(Session session, JObject data) {
        Account me = session.account;
        int map_id = me.MapId;
        if (!watching) {
            watching = true;
            WatchDepartures();
        }
        if (!present.TryGetValue(me, out int shown) || shown != map_id) {
            Leave(me);
            present[me] = map_id;
            PushToMap(map_id, "world.playerEnter", PlayerData(me), me);
        }
        var players = present.Where(p => p.Value == map_id && p.Key != me && p.Key.session != null).Select(p => PlayerData(p.Key));
        var global = GameServer.Online().Select(a => (string)a.core["charname"]);
        return GameServer.Ok(new { players, global });
    }

    // Monster groups of the map and its level range (0-0 for a city).
    [Route("world.loadMonsters")]
    static JObject LoadMonsters(Session session, JObject data) {
        JObject map = Map(session.account.MapId);
        int level_min = 0, level_max = 0;
        if ((string)map["map_type"] != "CITY") {
            int[] range = ((string)map["level_range"]).Split('-').Select(int.Parse).ToArray();
            level_min = range[0];
            level_max = range[1];
        }
        var monsters = Monsters(session.account.MapId).Where(m => !awayMonsters.Contains((string)m["id"]));
        return GameServer.Ok(new { level_min, level_max, monsters });
    }

    [Route("world.loadNPCs")]
    static JObject LoadNPCs(Session session, JObject data) {
        var npcs = GameServer.ReadData("npcs.json").Where(n => (int)n["map_id"] == session.account.MapId);
        return GameServer.Ok(new { npcs });
    }

    [Route("world.loadResources")]
    static JObject LoadResources(Session session, JObject data) {
        var resources = World["resources"].Where(r => (int)r["map_id"] == session.account.MapId).Select(ResourceData);
        return GameServer.Ok(new { resources });
    }

    [Route("world.loadPortals")]
    static JObject LoadPortals(Session session, JObject data) {
        var portals = World["portals"].Where(p => (int)p["source_map"] == session.account.MapId);
        return GameServer.Ok(new { portals });
    }

    // A GM's upload of a map's tiles (GridMapper); the stand-in's maps are the client's own files.
    [Route("world.mapMapping")]
    static JObject MapMapping(Session session, JObject data) {
        if (!session.account.gm) {
            return GameServer.Fail("$gm_only");
        }
        return GameServer.Ok();
    }

    #endregion

    #region movement

    // {source, target}: the player walks from source toward target, one cell per its speed (ms), until
    // it reports another direction or where it stopped; the others on the map see it walk.
    [Route("world.movementStarted")]
    static JObject MovementStarted(Session session, JObject data) {
        Account me = session.account;
        StopGathering(me);
        me.core["current_cell"] = data["source"];
        walks[me] = (me.MapId, data["source"], data["target"], DateTime.UtcNow);
        PushToMap(me.MapId, "world.playerMove", new JObject { ["id"] = me.id, ["source"] = data["source"], ["target"] = data["target"] }, me);
        return GameServer.Ok();
    }

    // {cell, facing}: where the player stopped. In a dungeon, monster groups in range step toward it.
    [Route("world.movementEnded")]
    static JObject MovementEnded(Session session, JObject data) {
        Account me = session.account;
        walks.Remove(me);
        me.core["current_cell"] = data["cell"];
        me.core["map_facing"] = data["facing"];
        PushToMap(me.MapId, "world.playerStop", new JObject { ["id"] = me.id, ["cell"] = data["cell"], ["facing"] = data["facing"] }, me);
        if ((int)Map(me.MapId)["dungeon_id"] != 0) {
            Aggro(me);
        }
        return GameServer.Ok();
    }

    // {type: "portal" | "monster", id, avatar_id, player_unit_id, leave_dungeon, story_mode}
    [Route("world.checkPosition")]
    static JObject CheckPosition(Session session, JObject data) {
        Account me = session.account;
        StopGathering(me);
        string id = (string)data["id"];
        if ((string)data["type"] == "monster") {
            return TouchMonster(me, id);
        }
        JToken portal = World["portals"].FirstOrDefault(p => (string)p["id"] == id && (int)p["source_map"] == me.MapId);
        if (portal == null) {
            return GameServer.Fail("$portal_not_found");
        }
        if (!(bool)portal["working"]) {
            return GameServer.Fail("$portal_not_working");
        }
        if (Distance(Here(me), portal["source_cell"]) > 0) {
            return GameServer.Fail("$portal_too_far");
        }
        JObject target = Map((int)portal["target_map"]);
        JObject instance_progress = null;
        if ((int)target["dungeon_id"] != 0 && (int)Map(me.MapId)["dungeon_id"] == 0) {
            var entered = EnterDungeon(me, target, data);
            if (entered.error != null) {
                return entered.error;
            }
            instance_progress = entered.progress;
        }
        if ((int)target["dungeon_id"] == 0 && (int)Map(me.MapId)["dungeon_id"] != 0 && !(bool)data["leave_dungeon"]) {
            return GameServer.Fail("$leave_dungeon", new { redirect = "leave_dungeon" });
        }
        MoveTo(me, (int)portal["target_map"], portal["target_cell"]);
        return GameServer.Ok(new { instance_progress });
    }

    // The first entry into a dungeon asks for an avatar and a unit (or story mode); the instance
    // then stays the player's.
    static (JObject error, JObject progress) EnterDungeon(Account me, JObject target, JObject data) {
        int dungeon_id = (int)target["dungeon_id"];
        JObject progress = (JObject)me.player["instances"].FirstOrDefault(i => (int)i["core"]["dungeon_id"] == dungeon_id);
        int avatar_id = (int?)data["avatar_id"] ?? 0;
        int unit_id = (int?)data["player_unit_id"] ?? 0;
        if (progress != null) {
            return (null, progress);
        }
        if (avatar_id == 0 && !(bool)data["story_mode"]) {
            var dungeon_spawns = Monsters((int)target["id"]).Select(m => m["spawn"]);
            return (GameServer.Fail("$select_avatar", new { redirect = "select_avatar", dungeon_spawns }), null);
        }
        if (avatar_id != 0) {
            if (!me.player["avatars"].Any(a => (int)a["avatar_id"] == avatar_id)) {
                return (GameServer.Fail("$avatar_not_found"), null);
            }
            if (!me.player["units"].Any(u => (int)u["core"]["id"] == unit_id)) {
                return (GameServer.Fail("$unit_not_found"), null);
            }
        }
        progress = new JObject {
            ["core"] = new JObject { ["id"] = GameServer.NextId(), ["dungeon_id"] = dungeon_id, ["expires_at"] = DateTime.UtcNow.AddHours(1) },
            ["owner"] = new JObject { ["id"] = me.id, ["charname"] = me.core["charname"] },
            ["avatar"] = avatar_id != 0,
            ["qty_done"] = 0,
            ["qty_all"] = Monsters((int)target["id"]).Count(),
            ["playersIds"] = new JArray(me.id),
        };
        ((JArray)me.player["instances"]).Add(progress);
        return (null, progress);
    }

    // A monster group next to the player goes to battle with it (BattleRoutes.StartBattle) and leaves
    // the map until it respawns.
    static JObject TouchMonster(Account me, string id) {
        JToken monster = Monsters(me.MapId).FirstOrDefault(m => (string)m["id"] == id && !awayMonsters.Contains(id));
        if (monster == null) {
            return GameServer.Fail("$monster_not_found");
        }
        if (Distance(Here(me), monster["cell"]) > 1) {
            return GameServer.Fail("$monster_too_far");
        }
        walks.Remove(me);
        awayMonsters.Add(id);
        int map_id = me.MapId;
        PushToMap(map_id, "world.monsterDespawn", new JObject { ["mid"] = id });
        Later((int)monster["respawn"] * 1000, () => {
            awayMonsters.Remove(id);
            PushToMap(map_id, "world.monsterSpawn", monster);
        });
        string battle_id = BattleRoutes.StartBattle("monster", new List<Account> { me }, null, (JArray)monster["unit_list"]);
        return GameServer.Ok(new { action = "battle", id = battle_id });
    }

    // Where the player is now, kept as its cell: on a walk, its start and a cell more in its direction
    // for each step its speed has allowed since. The client reports a walk only when its direction
    // changes, and a click-walk's interaction before where it stopped: an accepted one ends the walk.
    static JToken Here(Account me) {
        if (walks.TryGetValue(me, out var walk) && walk.map_id == me.MapId) {
            int steps = (int)Math.Round((DateTime.UtcNow - walk.start).TotalMilliseconds / (int)me.player["stats"]["speed"]);
            JToken s = walk.source, t = walk.target;
            me.core["current_cell"] = steps == 0 ? s : new JObject {
                ["x"] = (int)s["x"] + ((int)t["x"] - (int)s["x"]) * steps, ["y"] = (int)s["y"] + ((int)t["y"] - (int)s["y"]) * steps, ["z"] = t["z"],
            };
        }
        return me.core["current_cell"];
    }

    static void Aggro(Account me) {
        JToken cell = me.core["current_cell"];
        foreach (JObject monster in Monsters(me.MapId).Where(m => !awayMonsters.Contains((string)m["id"]))) {
            int d = Distance(cell, monster["cell"]);
            if (d < 2 || d > aggroRange) continue;
            JToken source = monster["cell"];
            int dx = (int)cell["x"] - (int)source["x"], dy = (int)cell["y"] - (int)source["y"];
            JObject target = (JObject)source.DeepClone();
            if (Math.Abs(dx) >= Math.Abs(dy)) {
                target["x"] = (int)source["x"] + Math.Sign(dx);
            } else {
                target["y"] = (int)source["y"] + Math.Sign(dy);
            }
            monster["cell"] = target;
            var aggro = new JArray();
            for (int x = -aggroRange; x <= aggroRange; x++) {
                for (int y = -aggroRange; y <= aggroRange; y++) {
                    if (Math.Abs(x) + Math.Abs(y) <= aggroRange) {
                        aggro.Add(new JObject { ["x"] = (int)target["x"] + x, ["y"] = (int)target["y"] + y, ["z"] = target["z"] });
                    }
                }
            }
            PushToMap(me.MapId, "world.monsterMove", new JObject { ["id"] = monster["id"], ["source"] = source, ["target"] = target, ["aggro"] = aggro });
        }
    }

    #endregion

    #region fast travel

    // {map_id}: the player stands on that map's fast-travel point and activates it.
    [Route("world.activateFastTravel")]
    static JObject ActivateFastTravel(Session session, JObject data) {
        Account me = session.account;
        int map_id = (int)data["map_id"];
        JObject map = Map(map_id);
        if (me.MapId != map_id || !(bool)map["fast_travel"] || Distance(Here(me), map["warp_cell"]) > 0) {
            return GameServer.Fail("$fasttravel_not_here");
        }
        walks.Remove(me);
        PlayerMap(me, map_id)["fast_travel"] = true;
        return GameServer.Ok();
    }

    // {map_id}: from an active point to another active one, for 50 gold per unit of world distance.
    [Route("world.useFastTravel")]
    static JObject UseFastTravel(Session session, JObject data) {
        Account me = session.account;
        JObject from = Map(me.MapId);
        JObject to = Map((int)data["map_id"]);
        if (!IsActive(me, from) || Distance(Here(me), from["warp_cell"]) > 0) {
            return GameServer.Fail("$fasttravel_not_here");
        }
        if (!IsActive(me, to)) {
            return GameServer.Fail("$fasttravel_not_active");
        }
        int cost = Distance(from["world_pos"], to["world_pos"]) * 50;
        if ((int)me.core["currency_gold"] < cost) {
            return GameServer.Fail("$not_enough_gold");
        }
        me.core["currency_gold"] = (int)me.core["currency_gold"] - cost;
        MoveTo(me, (int)to["id"], to["warp_cell"]);
        return GameServer.Ok();
    }

    static bool IsActive(Account me, JObject map) {
        return (bool)map["fast_travel"] && (bool?)PlayerMap(me, (int)map["id"])["fast_travel"] == true;
    }

    #endregion

    #region gathering

    // {map_resource_id}: the player next to a full node starts gathering it; after the gather time
    // the loot and the profession's experience arrive, the node empties and, after its resource's
    // respawn time, fills again.
    [Route("world.gatherResource")]
    static JObject GatherResource(Session session, JObject data) {
        Account me = session.account;
        int id = (int)data["map_resource_id"];
        JToken node = World["resources"].FirstOrDefault(r => (int)r["id"] == id && (int)r["map_id"] == me.MapId);
        if (node == null) {
            return GameServer.Fail("$resource_not_found");
        }
        string error = null;
        int resource_id = (int)node["resource_id"];
        JToken required = GameServer.Table("profession_resource").FirstOrDefault(pr => (int)pr["resource_id"] == resource_id);
        JToken profession = required == null ? null : me.player["professions"].FirstOrDefault(p => (int)p["profession_id"] == (int)required["profession_id"]);
        var loot = GameServer.Table("resource_loot").Where(l => (int)l["resource_id"] == resource_id).ToList();
        if (gathered.Contains(id)) {
            error = "$resource_already_gathered";
        } else if (gathering.ContainsKey(id)) {
            error = "$resource_already_gathering";
        } else if (Distance(Here(me), node["map_pos"]) != 1) {
            error = "$resource_too_far";
        } else if (profession != null && (int)profession["level"] < (int)required["level"]) {
            error = "$profession_level_required";
        } else if (loot.All(l => MaxInventory((int)l["item_id"]) > 0 && Qty(me, (int)l["item_id"]) >= MaxInventory((int)l["item_id"]))) {
            error = "$resource_max_inventory";
        }
        if (error != null) {
            return GameServer.Fail(error, new { resource = ResourceData(node) });
        }
        walks.Remove(me);
        gathering[id] = me;
        int map_id = me.MapId;
        PushToMap(map_id, "world.gatherStart", new JObject { ["player_id"] = me.id, ["map_resource_id"] = id }, me);
        // As the client's DefProfessionResource.gather: 5 s at the required level, 0.5 s less per level
        // above it, 1 s at least.
        int time = profession == null ? (int)node["gatherTime"] : (int)(Math.Clamp(5 - ((int)profession["level"] - (int)required["level"]) * 0.5, 1, 5) * 1000);
        Later(time, () => {
            if (!gathering.TryGetValue(id, out Account who) || who != me) return;
            gathering.Remove(id);
            gathered.Add(id);
            var addedItems = new JArray(loot.Select(l => AddItem(me, (int)l["item_id"], new Random().Next((int)l["qt_min"], (int)l["qt_max"] + 1))));
            if (profession != null) {
                PanelRoutes.AddExperience((JObject)profession, gatherExperience);
            }
            me.session?.Push("world.gatherDone", new JObject { ["map_resource_id"] = id, ["addedItems"] = addedItems, ["profession"] = profession });
            NpcRoutes.UpdateItemGoals(me);
            foreach (JToken added in addedItems) {
                PanelRoutes.CountTask(me, "gather_item:" + added["item_id"], (int)added["amount"]);
            }
            PushToMap(map_id, "world.resourceEmpty", new JObject { ["id"] = id });
            int respawn = (int)GameServer.Table("resource").First(r => (int)r["id"] == resource_id)["respawn"];
            Later(respawn * 1000, () => {
                gathered.Remove(id);
                PushToMap(map_id, "world.resourceRespawn", new JObject { ["id"] = id, ["map_pos"] = node["map_pos"] });
            });
        });
        return GameServer.Ok();
    }

    static void StopGathering(Account me) {
        foreach (int id in gathering.Where(g => g.Value == me).Select(g => g.Key).ToList()) {
            gathering.Remove(id);
            PushToMap(me.MapId, "world.gatherCancel", new JObject { ["player_id"] = me.id, ["map_resource_id"] = id }, me);
        }
    }

    // Adds to the stack of that item (up to its inventory cap) or makes a new one.
    static JObject AddItem(Account me, int item_id, int amount) {
        JObject row = (JObject)me.player["items"].FirstOrDefault(i => (int)i["item_id"] == item_id);
        if (row == null) {
            row = new JObject { ["id"] = GameServer.NextId(), ["player_id"] = me.id, ["item_id"] = item_id, ["qty"] = 0 };
            ((JArray)me.player["items"]).Add(row);
        }
        int max = MaxInventory(item_id);
        if (max > 0) {
            amount = Math.Min(amount, max - (int)row["qty"]);
        }
        row["qty"] = (int)row["qty"] + amount;
        return new JObject { ["item_id"] = item_id, ["amount"] = amount, ["player_item_id"] = row["id"] };
    }

    static int Qty(Account me, int item_id) {
        return me.player["items"].Where(i => (int)i["item_id"] == item_id).Sum(i => (int)i["qty"]);
    }

    static int MaxInventory(int item_id) {
        return (int)GameServer.Table("item").First(i => (int)i["id"] == item_id)["max_inventory"];
    }

    static JObject ResourceData(JToken node) {
        int id = (int)node["id"];
        return new JObject {
            ["core"] = new JObject { ["id"] = id, ["map_pos"] = node["map_pos"] },
            ["resource"] = GameServer.Table("resource").First(r => (int)r["id"] == (int)node["resource_id"]),
            ["gatherTime"] = node["gatherTime"],
            ["gathered"] = gathered.Contains(id),
        };
    }

    #endregion

    #region players

    static JObject PlayerData(Account a) {
        return new JObject { ["core"] = a.core, ["stats"] = a.player["stats"] };
    }

    // The player goes to another map: the old one's players see it leave.
    static void MoveTo(Account me, int map_id, JToken cell) {
        Leave(me);
        walks.Remove(me);
        me.core["current_map"] = map_id;
        me.core["current_cell"] = cell;
        PlayerMap(me, map_id);
        PanelRoutes.CountTask(me, "visit_map:" + map_id, 1);
    }

    static void Leave(Account me) {
        StopGathering(me);
        if (present.TryGetValue(me, out int map_id)) {
            present.Remove(me);
            PushToMap(map_id, "world.playerLeave", new JObject { ["pid"] = me.id }, me);
        }
    }

    // Players who went offline leave their map.
    static async void WatchDepartures() {
        while (true) {
            await Task.Delay(200).ConfigureAwait(false);
            lock (GameServer.sync) {
                foreach (Account a in present.Keys.Where(a => a.session == null).ToList()) {
                    Leave(a);
                }
            }
        }
    }

    // Only the players shown on that map are told.
    static void PushToMap(int map_id, string route, JToken data, Account except = null) {
        foreach (Account a in present.Where(p => p.Value == map_id && p.Key != except && p.Key.session != null).Select(p => p.Key).ToList()) {
            a.session.Push(route, data);
        }
    }

    // The player's entry of that map (made on the first visit).
    static JObject PlayerMap(Account me, int map_id) {
        JObject row = (JObject)me.player["maps"].FirstOrDefault(m => (int)m["map_id"] == map_id);
        if (row == null) {
            row = new JObject { ["id"] = GameServer.NextId(), ["player_id"] = me.id, ["map_id"] = map_id, ["fast_travel"] = false };
            ((JArray)me.player["maps"]).Add(row);
        }
        return row;
    }

    #endregion

    static JObject Map(int map_id) {
        return (JObject)GameServer.Table("map").First(m => (int)m["id"] == map_id);
    }

    static IEnumerable<JObject> Monsters(int map_id) {
        return World["monsters"].Cast<JObject>().Where(m => (int)m["map_id"] == map_id);
    }

    // Grid distance of two cells, z aside.
    static int Distance(JToken a, JToken b) {
        return Math.Abs((int)a["x"] - (int)b["x"]) + Math.Abs((int)a["y"] - (int)b["y"]);
    }

    static async void Later(int ms, Action action) {
        await Task.Delay(ms).ConfigureAwait(false);
        lock (GameServer.sync) {
            action();
        }
    }
}
