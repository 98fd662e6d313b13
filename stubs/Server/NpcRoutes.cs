// Game-server stand-in: routes npc.* and the player's quest, shop and var routes (NPC talk, quests, inn, gifts, shop).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// Carries out the NPC, quest, shop and player-variable requests on the shared in-memory account
/// state. Each route finds its NPC only on the player's map, reads game rows through
/// GameServer.Table, and edits the account's player JSON (items, quests, units, vars, avatars) and
/// its core gold in place, so the reply reflects the new state. The NPC list and shop stock are
/// loaded once into static fields, and bought stock is taken from those shared rows. A quest is
/// added with one progress row per goal, item goals counted from the inventory at once;
/// UpdateItemGoals after inventory changes and BattleWon after won battles advance that progress
/// and push changed quests, and turnQuest checks the goals before taking goal items, giving rewards
/// and marking the quest done. Refused shop actions return the inventory and core so the client can
/// put them back.
/// </summary>
public static class NpcRoutes {
    // ServerData/npcs.json (the DBNPC rows; WorldRoutes reads them too) and ServerData/shops.json
    // (shop id -> stock rows; the stock is shared by every player and lasts while the server runs).
    static JArray npcs;
    static Dictionary<int, JArray> shops;

    #region data

    static JArray NPCs() {
        if (npcs == null) {
            npcs = (JArray)GameServer.ReadData("npcs.json");
        }
        return npcs;
    }

    // The NPC, when it stands on the player's map.
    static JObject NPCHere(Account a, int npc_id) {
        return NPCs().Cast<JObject>().FirstOrDefault(n => (int)n["id"] == npc_id && (int)n["map_id"] == a.MapId);
    }

    static JArray Stock(JObject npc) {
        if (shops == null) {
            shops = ((JArray)GameServer.ReadData("shops.json")).ToDictionary(s => (int)s["id"], s => (JArray)s["items"]);
        }
        return new JArray(npc["shop_ids"].SelectMany(id => shops[(int)id]));
    }

    static JObject Row(string table, int id) {
        return (JObject)GameServer.Table(table).FirstOrDefault(r => (int)r["id"] == id);
    }

    // The steps of the NPC's gossip, then of its quest scripts (with their quest id).
    static IEnumerable<(JArray script, int quest_id)> Scripts(JObject npc) {
        yield return ((JArray)npc["gossip_enus"], 0);
        foreach (JToken qs in GameServer.Table("quest_script").Where(qs => (int)qs["npc_id"] == (int)npc["id"])) {
            yield return ((JArray)qs["script_enus"], (int)qs["quest_id"]);
        }
    }

    static string Step(JArray script, int step_id) {
        return step_id >= 0 && step_id < script.Count ? (string)script[step_id] : "";
    }

    #endregion

    #region items

    static JArray Items(Account a) {
        return (JArray)a.player["items"];
    }

    static int Gold(Account a) {
        return (int)a.core["currency_gold"];
    }

    static JObject ItemRow(Account a, int player_item_id) {
        return Items(a).Cast<JObject>().FirstOrDefault(i => (int)i["id"] == player_item_id);
    }

    static bool Equipped(JObject row) {
        return ((int?)row["equipped_unit_id"] ?? 0) != 0;
    }

    static int CountItem(Account a, int item_id) {
        return Items(a).Where(i => (int)i["item_id"] == item_id).Sum(i => (int)i["qty"]);
    }

    // As the client's DefItem.stackable: gear does not stack, global consumables and the rest do.
    static bool Stackable(JObject item) {
        return (string)item["type"] == "GCONSUMABLE" || (string)item["category"] != "GEAR";
    }

    // Adds as the client's MyPlayer.AddItem does: onto the first row of the item when it stacks,
    // else new rows (one per unit when it does not). Returns each row touched with the amount added.
    static List<(JObject row, int amount)> AddItem(Account a, int item_id, int qty) {
        JObject item = Row("item", item_id);
        JObject stack = Items(a).Cast<JObject>().FirstOrDefault(i => (int)i["item_id"] == item_id);
        if (stack != null && Stackable(item)) {
            stack["qty"] = (int)stack["qty"] + qty;
            return new List<(JObject, int)> { (stack, qty) };
        }
        var added = new List<(JObject, int)>();
        foreach (int amount in Stackable(item) ? new[] { qty } : Enumerable.Repeat(1, qty)) {
            var row = new JObject { ["id"] = GameServer.NextId(), ["player_id"] = a.id, ["item_id"] = item_id, ["qty"] = amount };
            Items(a).Add(row);
            added.Add((row, amount));
        }
        return added;
    }

    static void SetQty(JObject row, int qty) {
        row["qty"] = qty;
        if (qty <= 0 && row.Parent != null) {
            row.Remove();
        }
    }

    // What a refused item action rolls back to: the whole inventory and the core (gold).
    static object ItemsRollback(Account a) {
        return new { items = Items(a), core = a.core };
    }

    #endregion

    #region quests

    static JArray Quests(Account a) {
        return (JArray)a.player["quests"];
    }

    static JObject QuestOf(Account a, int quest_id) {
        return Quests(a).Cast<JObject>().FirstOrDefault(q => (int)q["core"]["quest_id"] == quest_id);
    }

    static bool Running(JObject pQuest) {
        return pQuest != null && !(bool)pQuest["core"]["completed"];
    }

    // As the client's MyPlayer.GetLevel: the average of the four highest unit levels.
    static int Level(Account a) {
        var levels = a.player["units"].Select(u => (int)u["core"]["level"]).OrderByDescending(l => l).Take(4).ToList();
        return levels.Count == 0 ? -1 : (int)levels.Average();
    }

    static List<JToken> Goals(int quest_id) {
        return GameServer.Table("quest_goal").Where(g => (int)g["quest_id"] == quest_id).ToList();
    }

    static int Progress(JObject pQuest, int goal_id) {
        return (int?)pQuest["progress"].FirstOrDefault(p => (int)p["quest_goal_id"] == goal_id)?["qty"] ?? 0;
    }

    // Item goals count what the inventory holds. Called after every change of the inventory.
    public static void UpdateItemGoals(Account a) {
        UpdateGoals(a, "ITEM", (goal, qty) => CountItem(a, (int)goal["reference_id"]));
    }

    // The monsters (by job) beaten in a battle the player won count into the kill goals of their job
    // (reference 0: of any monster), and the battle into the alpha tasks.
    public static void BattleWon(Account a, IEnumerable<int> job_ids) {
        UpdateGoals(a, "KILL", (goal, qty) => Math.Min((int)goal["qty"], qty + job_ids.Count(id => (int)goal["reference_id"] == 0 || (int)goal["reference_id"] == id)));
        PanelRoutes.CountTask(a, "battle_win", 1);
    }

    // The goals of that type of the running quests take count(goal, qty); a quest whose progress
    // changed is pushed (MyPlayer.UpdateQuest).
    static void UpdateGoals(Account a, string goal_type, Func<JObject, int, int> count) {
        foreach (JObject pQuest in Quests(a).Cast<JObject>().Where(Running)) {
            bool changed = false;
            foreach (JObject p in pQuest["progress"]) {
                JObject goal = Row("quest_goal", (int)p["quest_goal_id"]);
                if ((string)goal["goal_type"] != goal_type) continue;
                int qty = count(goal, (int)p["qty"]);
                if ((int)p["qty"] != qty) {
                    p["qty"] = qty;
                    changed = true;
                }
            }
            if (changed) {
                a.session?.Push("player.quest", pQuest);
            }
        }
    }

    [Route("player.addQuest")]
    static JObject AddQuest(Session session, JObject data) {
        Account a = session.account;
        int quest_id = (int)data["quest_id"];
        int npc_id = (int?)data["npc_id"] ?? 0;
        JObject quest = Row("quest", quest_id);
        if (quest == null) {
            return GameServer.Fail("$quest_not_found");
        }
        if (Level(a) < (int)quest["reqlevel"]) {
            return GameServer.Fail("$quest_not_enough_level");
        }
        // Started by its NPC, or (start_npc_id 0) by an item the player holds.
        if ((int)quest["start_npc_id"] == 0) {
            bool hasItem = Items(a).Any(i => (int)Row("item", (int)i["item_id"])["start_quest_id"] == quest_id);
            if (npc_id != 0 || !hasItem) return GameServer.Fail("$item_missing");
        } else if (npc_id != (int)quest["start_npc_id"] || NPCHere(a, npc_id) == null) {
            return GameServer.Fail("$quest_not_found");
        }
        bool chainDone = GameServer.Table("quest_chain").Where(c => (int)c["quest_id"] == quest_id)
            .All(c => QuestOf(a, (int)c["before_id"])?["core"]["completed"]?.Value<bool>() == true);
        JObject old = QuestOf(a, quest_id);
        if (!chainDone || old != null && !((string)quest["quest_type"] == "REPEAT" && !Running(old))) {
            return GameServer.Fail("$quest_not_found");
        }
        old?.Remove();

        int id = GameServer.NextId();
        var pQuest = new JObject {
            ["core"] = new JObject { ["id"] = id, ["player_id"] = a.id, ["quest_id"] = quest_id, ["completed"] = false },
            ["progress"] = new JArray(Goals(quest_id).Select(g => new JObject {
                ["id"] = GameServer.NextId(), ["player_quest_id"] = id, ["quest_goal_id"] = g["id"],
                ["qty"] = (string)g["goal_type"] == "ITEM" ? CountItem(a, (int)g["reference_id"]) : 0,
            })),
        };
        Quests(a).Add(pQuest);
        return GameServer.Ok(new { data = pQuest, grants = new JArray() });
    }

    // picks: reward block -> the reward id chosen in it. Goal items are taken, the rewards given:
    // addedItems as amounts added, removedItems as the rows' new amounts.
    [Route("player.turnQuest")]
    static JObject TurnQuest(Session session, JObject data) {
        Account a = session.account;
        int quest_id = (int)data["quest_id"];
        JObject quest = Row("quest", quest_id);
        JObject pQuest = QuestOf(a, quest_id);
        if (quest == null || !Running(pQuest) || (int)data["npc_id"] != (int)quest["end_npc_id"] || NPCHere(a, (int)data["npc_id"]) == null) {
            return GameServer.Fail("$quest_not_found");
        }
        foreach (JToken g in Goals(quest_id).Where(g => !(bool)g["fake"])) {
            bool item = (string)g["goal_type"] == "ITEM";
            int have = item ? CountItem(a, (int)g["reference_id"]) : Progress(pQuest, (int)g["id"]);
            if (have < (int)g["qty"]) {
                return GameServer.Fail(item ? "$item_notenough" : "$quest_not_found");
            }
        }
        var picks = data["picks"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>();
        var rewards = GameServer.Table("quest_reward").Where(r => (int)r["quest_id"] == quest_id).ToList();
        foreach (int block in rewards.Select(r => (int)r["block"]).Where(b => b != 0).Distinct()) {
            if (!picks.TryGetValue(block, out int pick) || !rewards.Any(r => (int)r["id"] == pick && (int)r["block"] == block)) {
                return GameServer.Fail("$quest_rewards_failed");
            }
        }

        var touched = new List<JObject>();
        foreach (JToken g in Goals(quest_id).Where(g => (string)g["goal_type"] == "ITEM")) {
            int qty = (int)g["qty"];
            foreach (JObject row in Items(a).Cast<JObject>().Where(i => (int)i["item_id"] == (int)g["reference_id"] && !Equipped(i)).ToList()) {
                if (qty == 0) break;
                int take = Math.Min(qty, (int)row["qty"]);
                SetQty(row, (int)row["qty"] - take);
                qty -= take;
                touched.Add(row);
            }
        }
        var addedItems = new JArray();
        foreach (JToken r in rewards.Where(r => (int)r["block"] == 0 || picks[(int)r["block"]] == (int)r["id"])) {
            int qty = (int)r["qty"];
            switch ((string)r["reward_type"]) {
                case "GOLD":
                    a.core["currency_gold"] = Gold(a) + qty;
                    addedItems.Add(new JObject { ["rtype"] = "GOLD", ["amount"] = qty });
                    break;
                case "ITEM":
                    foreach (var (row, amount) in AddItem(a, (int)r["reference_id"], qty)) {
                        addedItems.Add(new JObject { ["rtype"] = "ITEM", ["item_id"] = r["reference_id"], ["player_item_id"] = row["id"], ["amount"] = amount });
                    }
                    break;
                case "AVATAR":
                    JArray avatars = (JArray)a.player["avatars"];
                    JToken avatar = avatars.FirstOrDefault(v => (int)v["avatar_id"] == (int)r["reference_id"]);
                    if (avatar == null) {
                        avatars.Add(avatar = new JObject { ["id"] = GameServer.NextId(), ["avatar_id"] = r["reference_id"], ["level"] = 1, ["experience"] = 0 });
                    }
                    avatar["experience"] = (int)avatar["experience"] + qty;
                    addedItems.Add(new JObject { ["rtype"] = "AVATAR", ["avatar_id"] = r["reference_id"], ["amount"] = qty });
                    break;
            }
        }
        pQuest["core"]["completed"] = true;
        UpdateItemGoals(a);
        PanelRoutes.CountTask(a, "quest_done:" + quest_id, 1);
        return GameServer.Ok(new {
            addedItems,
            removedItems = touched.Distinct().Select(row => new { rtype = "ITEM", player_item_id = row["id"], item_id = row["item_id"], amount = row["qty"] }),
            completed = true,
            player_quest_id = pQuest["core"]["id"],
        });
    }

    // The quest's own items (part_quest_id) go with it.
    [Route("player.abandonQuest")]
    static JObject AbandonQuest(Session session, JObject data) {
        Account a = session.account;
        JObject pQuest = Quests(a).Cast<JObject>().FirstOrDefault(q => (int)q["core"]["id"] == (int)data["player_quest_id"]);
        if (!Running(pQuest)) {
            return GameServer.Fail("$quest_not_found");
        }
        int quest_id = (int)pQuest["core"]["quest_id"];
        pQuest.Remove();
        var removed = Items(a).Cast<JObject>().Where(i => (int)Row("item", (int)i["item_id"])["part_quest_id"] == quest_id).ToList();
        removed.ForEach(row => SetQty(row, 0));
        return GameServer.Ok(new {
            addedItems = new JArray(),
            removedItems = removed.Select(row => new { rtype = "ITEM", player_item_id = row["id"], item_id = row["item_id"], amount = 0 }),
            completed = false,
            player_quest_id = pQuest["core"]["id"],
        });
    }

    [Route("player.setVar")]
    static JObject SetVar(Session session, JObject data) {
        JArray vars = (JArray)session.account.player["vars"];
        JToken pvar = vars.FirstOrDefault(v => (string)v["key"] == (string)data["key"]);
        if (pvar == null) {
            vars.Add(pvar = new JObject { ["key"] = data["key"] });
        }
        pvar["value"] = data["value"];
        return GameServer.Ok();
    }

    #endregion

    #region npc

    [Route("npc.restUnits")]
    static JObject RestUnits(Session session, JObject data) {
        Account a = session.account;
        JObject npc = NPCHere(a, (int)data["npc_id"]);
        if (npc == null || (int)npc["inn_price"] <= 0) {
            return GameServer.Fail("$npc_script_failed", new { a.core });
        }
        int cost = (int)npc["inn_price"];
        if (Gold(a) < cost) {
            return GameServer.Fail("$not_enough_gold", new { a.core });
        }
        a.core["currency_gold"] = Gold(a) - cost;
        foreach (JToken unit in a.player["units"]) {
            unit["core"]["pr_hp"] = 1;
            unit["core"]["pr_ap"] = 1;
            unit["core"]["pr_mp"] = 1;
        }
        return GameServer.Ok();
    }

    // The items of an "add-item|{item_id:qty}" or "ensure-item|{item_id:qty}" step of the NPC's
    // gossip or quest scripts; a quest's step only while the quest runs.
    [Route("npc.playerItem")]
    static JObject PlayerItem(Session session, JObject data) {
        Account a = session.account;
        JObject npc = NPCHere(a, (int)data["npc_id"]);
        var found = npc == null ? default : Scripts(npc)
            .Select(s => (step: Step(s.script, (int)data["step_id"]), s.quest_id))
            .FirstOrDefault(s => s.step.StartsWith("add-item|") || s.step.StartsWith("ensure-item|"));
        if (found.step == null) {
            return GameServer.Fail("$npc_script_failed", new { items = Items(a) });
        }
        if (found.quest_id != 0 && !Running(QuestOf(a, found.quest_id))) {
            return GameServer.Fail("$item_notinquest", new { items = Items(a) });
        }
        string[] parts = found.step.Split('|');
        foreach (var pair in JObject.Parse(parts[1])) {
            int item_id = int.Parse(pair.Key);
            int qty = (int)pair.Value;
            JObject row = Items(a).Cast<JObject>().FirstOrDefault(i => (int)i["item_id"] == item_id);
            if (parts[0] == "add-item") {
                AddItem(a, item_id, qty);
            } else if (row != null) {
                row["qty"] = Math.Max((int)row["qty"], qty);
            } else {
                Items(a).Add(new JObject { ["id"] = GameServer.NextId(), ["player_id"] = a.id, ["item_id"] = item_id, ["qty"] = qty });
            }
        }
        UpdateItemGoals(a);
        return GameServer.Ok();
    }

    // A "battle|<code>" or "questbattle" step of the NPC's gossip, or of the quest's script there;
    // the monsters fought are those of ServerData/npc_battles.json for the NPC and code.
    [Route("npc.startBattle")]
    static JObject StartBattle(Session session, JObject data) {
        Account a = session.account;
        JObject npc = NPCHere(a, (int)data["npc_id"]);
        int quest_id = (int?)data["quest_id"] ?? 0;
        JArray script = npc == null ? null : Scripts(npc).FirstOrDefault(s => s.quest_id == quest_id).script;
        string step = script == null ? "" : Step(script, (int)data["step_id"]);
        string code = step.Split('|').Last();
        JToken battle = ((JArray)GameServer.ReadData("npc_battles.json"))
            .FirstOrDefault(b => (int)b["npc_id"] == (int)data["npc_id"] && (string)b["code"] == code);
        if (!step.StartsWith("battle|") && step != "questbattle" || battle == null || quest_id != 0 && !Running(QuestOf(a, quest_id))) {
            return GameServer.Fail("$npc_script_failed");
        }
        return GameServer.Ok(new { battle_id = BattleRoutes.StartBattle("npc", new List<Account> { a }, null, (JArray)battle["monsters"]) });
    }

    #endregion

    #region shop

    // The shop of an NPC on the player's map, open once its quest (shop_quest_id) is done.
    static JObject ShopHere(Account a, int npc_id) {
        JObject npc = NPCHere(a, npc_id);
        if (npc == null || !npc["shop_ids"].Any()) return null;
        int quest_id = (int)npc["shop_quest_id"];
        if (quest_id != 0 && QuestOf(a, quest_id)?["core"]["completed"]?.Value<bool>() != true) return null;
        return npc;
    }

    [Route("npc.getShopItems")]
    static JObject GetShopItems(Session session, JObject data) {
        JObject npc = ShopHere(session.account, (int)data["npc_id"]);
        if (npc == null) {
            return GameServer.Fail("$npc_script_failed");
        }
        return GameServer.Ok(new { items = Stock(npc) });
    }

    // tempIds: the client's ids of the new rows, in order; resolvedIds maps them to the real ones.
    [Route("player.buyItem")]
    static JObject BuyItem(Session session, JObject data) {
        Account a = session.account;
        JObject npc = ShopHere(a, (int)data["npc_id"]);
        int item_id = (int)data["item_id"];
        int qty = (int)data["qty"];
        JObject entry = npc == null ? null : (JObject)Stock(npc).FirstOrDefault(s => (int)s["item_id"] == item_id);
        if (entry == null || qty <= 0) {
            return GameServer.Fail("$item_not_found", ItemsRollback(a));
        }
        if ((int)entry["max_stock"] > 0 && (int)entry["stock"] < qty) {
            return GameServer.Fail("$shop_not_stock", ItemsRollback(a));
        }
        int cost = (int)Row("item", item_id)["buy_value"] * qty;
        if (cost > Gold(a)) {
            return GameServer.Fail("$not_enough_gold", ItemsRollback(a));
        }
        a.core["currency_gold"] = Gold(a) - cost;
        if ((int)entry["max_stock"] > 0) {
            entry["stock"] = (int)entry["stock"] - qty;
        }
        List<int> tempIds = data["tempIds"]?.ToObject<List<int>>() ?? new List<int>();
        var before = Items(a).ToList();
        var newRows = AddItem(a, item_id, qty).Where(r => !before.Contains(r.row)).ToList();
        var resolvedIds = new Dictionary<int, int>();
        for (int i = 0; i < tempIds.Count && i < newRows.Count; i++) {
            resolvedIds[tempIds[i]] = (int)newRows[i].row["id"];
        }
        UpdateItemGoals(a);
        return GameServer.Ok(new { resolvedIds });
    }

    // Takes qty as the client's MyPlayer.RemoveItemQty does: from the row, and for gear from other
    // unequipped rows of the item; pays sell_value for each.
    [Route("player.sellItem")]
    static JObject SellItem(Session session, JObject data) {
        Account a = session.account;
        JObject row = ItemRow(a, (int)data["player_item_id"]);
        if (ShopHere(a, (int)data["npc_id"]) == null || row == null) {
            return GameServer.Fail("$item_not_found", ItemsRollback(a));
        }
        JObject item = Row("item", (int)row["item_id"]);
        if (Equipped(row)) {
            return GameServer.Fail("$item_inuse", ItemsRollback(a));
        }
        if ((int)item["sell_value"] <= 0) {
            return GameServer.Fail("$item_cantsell", ItemsRollback(a));
        }
        int qty = Math.Abs((int)data["qty"]);
        int sold = 0;
        while (qty > 0) {
            JObject pick = (string)item["category"] != "GEAR" || qty <= (int)row["qty"] || row.Parent != null ? row
                : Items(a).Cast<JObject>().FirstOrDefault(i => (int)i["item_id"] == (int)item["id"] && !Equipped(i));
            int take = pick == null ? 0 : Math.Min(qty, (int)pick["qty"]);
            if (take == 0) break;
            SetQty(pick, (int)pick["qty"] - take);
            sold += take;
            qty -= take;
        }
        if (sold == 0) {
            return GameServer.Fail("$item_notenough", ItemsRollback(a));
        }
        a.core["currency_gold"] = Gold(a) + sold * (int)item["sell_value"];
        UpdateItemGoals(a);
        return GameServer.Ok();
    }

    #endregion
}
