// Game-server stand-in: routes chat.* (lines relayed to a channel), the GM routes player.gm* and the broadcasts and alerts that the server console sends.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static class ChatRoutes {

    #region chat

    // body {channel, message}: "1" reaches the sender's map, "2" everyone online, "p" the party.
    // The sender gets the line back like the others.
    [Route("chat.send")]
    static JObject Send(Session session, JObject data) {
        Account a = session.account;
        string channel = (string)data["channel"];
        string message = ((string)data["message"] ?? "").Trim();
        if (message == "") return GameServer.Fail("$chat_empty_message");
        List<Account> to;
        if (channel == "1") {
            to = GameServer.Online().Where(x => x.MapId == a.MapId).ToList();
        } else if (channel == "2") {
            to = GameServer.Online().ToList();
        } else if (channel == "p") {
            to = SocialRoutes.PartyOf(a)?.Where(x => x.session != null).ToList();
            if (to == null) return GameServer.Fail("$not_in_party");
        } else {
            return GameServer.Fail("$chat_bad_channel");
        }
        var line = new JObject {
            ["player"] = new JObject { ["core"] = a.core.DeepClone(), ["stats"] = a.player["stats"].DeepClone() },
            ["channel"] = channel,
            ["message"] = message,
        };
        foreach (Account x in to) {
            x.session.Push("chat.message", line);
        }
        return GameServer.Ok();
    }

    // A message in everyone's broadcast frame.
    public static void Broadcast(string message) {
        lock (GameServer.sync) {
            foreach (Account a in GameServer.Online().ToList()) {
                a.session.Push("chat.broadcast", new JObject { ["message"] = message });
            }
        }
    }

    // The standing world alert, sent with the login data too.
    public static string alert;

    // The world alert of everyone online; null takes it away.
    public static void Alert(string message) {
        lock (GameServer.sync) {
            alert = message;
            foreach (Account a in GameServer.Online().ToList()) {
                if (message == null) a.session.Push("chat.unsetAlert", new JObject());
                else a.session.Push("chat.alert", new JObject { ["message"] = message });
            }
        }
    }

    #endregion

    #region gm

    // Every GM route answers this to an account that is not a GM.
    static JObject Refuse() {
        return GameServer.Fail("$cant_run_gm_command");
    }

    static JObject Row(string table, int id) {
        return (JObject)GameServer.Table(table).FirstOrDefault(r => (int)r["id"] == id);
    }

    // {amount} -> {gold}, the new total.
    [Route("player.gmGetGold")]
    static JObject GmGetGold(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        JObject core = session.account.core;
        core["currency_gold"] = (int)core["currency_gold"] + (int)data["amount"];
        return GameServer.Ok(new { gold = (int)core["currency_gold"] });
    }

    // {item_id, amount} -> {addedItems}. Gear (but global consumables) comes one item per piece;
    // anything else joins the player's stack of it.
    [Route("player.gmAddItem")]
    static JObject GmAddItem(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        JObject item = Row("item", (int)data["item_id"]);
        if (item == null) return GameServer.Fail("$item_not_found");
        JArray addedItems = AddItem(session.account, item, (int)data["amount"]);
        NpcRoutes.UpdateItemGoals(session.account);
        return GameServer.Ok(new { addedItems });
    }

    static JArray AddItem(Account a, JObject item, int amount) {
        int item_id = (int)item["id"];
        JArray items = (JArray)a.player["items"];
        var added = new JArray();
        bool stackable = (string)item["type"] == "GCONSUMABLE" || (string)item["category"] != "GEAR";
        JToken stack = stackable ? items.FirstOrDefault(i => (int)i["item_id"] == item_id) : null;
        if (stack != null) {
            stack["qty"] = (int)stack["qty"] + amount;
            added.Add(Added("ITEM", new { player_item_id = (int)stack["id"], item_id, amount }));
            return added;
        }
        foreach (int qty in stackable ? new[] { amount } : Enumerable.Repeat(1, amount)) {
            int id = GameServer.NextId();
            items.Add(new JObject { ["id"] = id, ["player_id"] = a.id, ["item_id"] = item_id, ["qty"] = qty });
            added.Add(Added("ITEM", new { player_item_id = id, item_id, amount = qty }));
        }
        return added;
    }

    static JObject Added(string rtype, object fields) {
        JObject entry = JObject.FromObject(fields);
        entry["rtype"] = rtype;
        return entry;
    }

    // {card_id, amount} -> {addedItems}; cards join the player's rank 1 stack of that card.
    [Route("player.gmAddCard")]
    static JObject GmAddCard(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        if (Row("card", (int)data["card_id"]) == null) return GameServer.Fail("$card_not_found");
        return GameServer.Ok(new { addedItems = new JArray(AddCard(session.account, (int)data["card_id"], (int)data["amount"])) });
    }

    // {amount} -> {addedItems}: amount of every card of the game.
    [Route("player.gmAddAllCards")]
    static JObject GmAddAllCards(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        int amount = (int)data["amount"];
        return GameServer.Ok(new { addedItems = new JArray(GameServer.Table("card").Select(c => AddCard(session.account, (int)c["id"], amount))) });
    }

    static JObject AddCard(Account a, int card_id, int amount) {
        JArray cards = (JArray)a.player["cards"];
        JToken card = cards.FirstOrDefault(c => (int)c["card_id"] == card_id && (int)c["rank"] == 1);
        if (card == null) {
            card = new JObject { ["id"] = GameServer.NextId(), ["card_id"] = card_id, ["qty"] = 0, ["rank"] = 1 };
            cards.Add(card);
        }
        card["qty"] = (int)card["qty"] + amount;
        return Added("CARD", new { card_id, amount, player_card = new { id = (int)card["id"], card_id, qty = amount, rank = 1 } });
    }

    // {level}: every unit at that level, from no experience. The client logs out to reload them.
    [Route("player.gmSetLevel")]
    static JObject GmSetLevel(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        foreach (JToken unit in session.account.player["units"]) {
            unit["core"]["level"] = (int)data["level"];
            unit["core"]["experience"] = 0;
        }
        return GameServer.Ok();
    }

    // {rarity, level}: every unit gets a new piece of each gear slot, the first gear of that rarity
    // and at most that required level. The client logs out to reload them.
    [Route("player.gmSetGear")]
    static JObject GmSetGear(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        Account a = session.account;
        var slots = new Dictionary<string, string> {
            { "HAND1", "HAND1" }, { "HAND2", "HAND2" }, { "HEAD", "HEAD" }, { "BODY", "BODY" }, { "FEET", "FEET" }, { "ACCESSORY", "ACCESSORY1" },
        };
        List<JToken> gear = GameServer.Table("item").Where(i => (string)i["category"] == "GEAR" && (string)i["rarity"] == (string)data["rarity"]
            && (int)i["required_level"] <= (int)data["level"]).ToList();
        foreach (JToken unit in a.player["units"]) {
            int unit_id = (int)unit["core"]["id"];
            JObject gears = (JObject)unit["core"]["gears"];
            foreach (var slot in slots) {
                JObject item = (JObject)gear.FirstOrDefault(i => (string)i["type"] == slot.Key);
                if (item == null) continue;
                int player_item_id = (int)AddItem(a, item, 1)[0]["player_item_id"];
                ((JArray)a.player["items"]).First(i => (int)i["id"] == player_item_id)["equipped_unit_id"] = unit_id;
                gears[slot.Value] = player_item_id;
            }
        }
        return GameServer.Ok();
    }

    [Route("player.gmRest")]
    static JObject GmRest(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        foreach (JToken unit in session.account.player["units"]) {
            unit["core"]["pr_hp"] = 1;
            unit["core"]["pr_ap"] = 1;
            unit["core"]["pr_mp"] = 1;
        }
        return GameServer.Ok();
    }

    // {map_id} -> {cell}, the map's warp cell.
    [Route("player.gmWarp")]
    static JObject GmWarp(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        JObject map = Row("map", (int)data["map_id"]);
        if (map == null) return GameServer.Fail("$map_not_found");
        JObject core = session.account.core;
        core["current_map"] = map["id"];
        core["current_cell"] = map["warp_cell"].DeepClone();
        return GameServer.Ok(new { cell = map["warp_cell"] });
    }

    // -> {battle_id}: a battle against the monsters of battle.json's "gm" list.
    [Route("player.gmBattle")]
    static JObject GmBattle(Session session, JObject data) {
        if (!session.account.gm) return Refuse();
        string battle_id = BattleRoutes.StartBattle("gm", new List<Account> { session.account }, null, (JArray)Battle.Data["gm"]);
        return GameServer.Ok(new { battle_id });
    }

    #endregion
}
