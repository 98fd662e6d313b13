// Game-server stand-in: the settings window's routes (password, tutorials, instances, battle comment) and the cash shop's (cashshop.*).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static class SettingsRoutes {
    // Comments sent with a battle error report: (account id, battle id, comment).
    public static List<(int player_id, string battle_id, string comment)> comments = new List<(int, string, string)>();

    const int refundGoldPerOutfit = 500;

    #region account

    // {old_password, new_password, confirm_password}
    [Route("player.changePassword")]
    static JObject ChangePassword(Session session, JObject data) {
        Account a = session.account;
        if ((string)data["old_password"] != a.password) {
            return GameServer.Fail("$wrong_password");
        }
        string password = (string)data["new_password"] ?? "";
        if (password == "" || password != (string)data["confirm_password"]) {
            return GameServer.Fail("$bad_password");
        }
        a.password = password;
        return GameServer.Ok();
    }

    // The tutorials' progress is kept by the client; the client logs out afterwards.
    [Route("player.resetTutorials")]
    static JObject ResetTutorials(Session session, JObject data) {
        return GameServer.Ok();
    }

    // The player's instances go, except those someone of theirs still stands in.
    [Route("instance.resetInstances")]
    static JObject ResetInstances(Session session, JObject data) {
        var instances = (JArray)session.account.player["instances"];
        var warnings = new List<string>();
        foreach (JObject progress in instances.Cast<JObject>().ToList()) {
            int dungeon_id = (int)progress["core"]["dungeon_id"];
            var maps = GameServer.Table("map").Where(m => (int)m["dungeon_id"] == dungeon_id).Select(m => (int)m["id"]).ToList();
            var ids = progress["playersIds"]?.Select(id => (int)id).ToList() ?? new List<int>();
            if (GameServer.Online().Any(a => ids.Contains(a.id) && maps.Contains(a.MapId))) {
                warnings.Add("$instance_players_inside");
                continue;
            }
            progress.Remove();
        }
        return GameServer.Ok(new { instances, warnings });
    }

    // {comment}: kept with the battle the player is in.
    [Route("battle.addCommentLog")]
    static JObject AddCommentLog(Session session, JObject data) {
        Battle battle = BattleRoutes.Of(session.account);
        if (battle == null) {
            return GameServer.Fail("$battle_not_found");
        }
        comments.Add((session.account.id, battle.id, (string)data["comment"]));
        return GameServer.Ok();
    }

    #endregion

    #region cash shop

    static JObject Outfit(int outfit_id) {
        return (JObject)GameServer.Table("outfit").FirstOrDefault(o => (int)o["id"] == outfit_id);
    }

    static JArray Outfits(Account a) {
        return (JArray)a.player["outfits"];
    }

    static JObject Owned(Account a, int outfit_id) {
        return (JObject)Outfits(a).FirstOrDefault(o => (int)o["outfit_id"] == outfit_id);
    }

    // The core field that holds the outfit worn in a section.
    static string Slot(JObject outfit) {
        switch ((string)outfit["section"]) {
            case "HEAD": return "hat_id";
            case "FACE": return "face_id";
            case "CHEST": return "chest_id";
            case "LEGS": return "legs_id";
            case "BACK": return "cloak_id";
            default: return "pet_id";
        }
    }

    // The others on the map see the new look.
    static JObject Dressed(Account a) {
        GameServer.PushToMap(a.MapId, "world.playerCore", a.core, a);
        return GameServer.Ok();
    }

    [Route("cashshop.loadOutfits")]
    static JObject LoadOutfits(Session session, JObject data) {
        return GameServer.Ok(new { list = GameServer.Table("outfit") });
    }

    // {outfit_id}: paid with tokens and gold; replies with every outfit of the player and the core.
    [Route("cashshop.buyOutfit")]
    static JObject BuyOutfit(Session session, JObject data) {
        Account a = session.account;
        JObject core = a.core;
        JObject outfit = Outfit((int)data["outfit_id"]);
        if (outfit == null) {
            return GameServer.Fail("$item_not_found");
        }
        if (Owned(a, (int)outfit["id"]) != null) {
            return GameServer.Fail("$outfit_already_buy");
        }
        int tokens = (int?)core["alpha_tokens"] ?? 0;
        int gold = (int)core["currency_gold"];
        if ((int)outfit["price_token"] > tokens) {
            return GameServer.Fail("$not_enough_tokens");
        }
        if ((int)outfit["price_gold"] > gold) {
            return GameServer.Fail("$not_enough_gold");
        }
        core["alpha_tokens"] = tokens - (int)outfit["price_token"];
        core["currency_gold"] = gold - (int)outfit["price_gold"];
        Outfits(a).Add(new JObject {
            ["id"] = GameServer.NextId(), ["player_id"] = a.id, ["outfit_id"] = outfit["id"],
            ["price_gold"] = outfit["price_gold"], ["price_token"] = outfit["price_token"],
            ["dtbuy"] = DateTime.UtcNow.ToString("yyyy-MM-dd"), ["show_ontop"] = false,
        });
        return GameServer.Ok(new { outfits = Outfits(a), core });
    }

    // {outfit_id}: an outfit the player owns, or a free one.
    [Route("cashshop.equipOutfit")]
    static JObject EquipOutfit(Session session, JObject data) {
        Account a = session.account;
        JObject outfit = Outfit((int)data["outfit_id"]);
        if (outfit == null || (int)outfit["price_token"] > 0 && Owned(a, (int)outfit["id"]) == null) {
            return GameServer.Fail("$item_not_found");
        }
        a.core[Slot(outfit)] = outfit["id"];
        return Dressed(a);
    }

    [Route("cashshop.unequipOutfit")]
    static JObject UnequipOutfit(Session session, JObject data) {
        Account a = session.account;
        JObject outfit = Outfit((int)data["outfit_id"]);
        if (outfit == null || (int?)a.core[Slot(outfit)] != (int)outfit["id"]) {
            return GameServer.Fail("$item_not_found");
        }
        a.core[Slot(outfit)] = null;
        return Dressed(a);
    }

    // {outfit_id, ontop}
    [Route("cashshop.setOutfitOnTop")]
    static JObject SetOutfitOnTop(Session session, JObject data) {
        Account a = session.account;
        int outfit_id = (int)data["outfit_id"];
        JObject owned = Owned(a, outfit_id);
        if (owned == null) {
            return GameServer.Fail("$item_not_found");
        }
        owned["show_ontop"] = data["ontop"];
        if ((int?)a.core["face_id"] == outfit_id) {
            a.core["face_ontop"] = data["ontop"];
            return Dressed(a);
        }
        return GameServer.Ok();
    }

    // Every outfit bought with tokens goes back for its tokens, at 500 gold each; the look is reset.
    [Route("cashshop.refundTokens")]
    static JObject RefundTokens(Session session, JObject data) {
        Account a = session.account;
        JObject core = a.core;
        var bought = Outfits(a).Where(o => (int)o["price_token"] > 0).ToList();
        int cost = bought.Count * refundGoldPerOutfit;
        if ((int)core["currency_gold"] < cost) {
            return GameServer.Fail("$not_enough_gold", new { core });
        }
        core["currency_gold"] = (int)core["currency_gold"] - cost;
        core["alpha_tokens"] = ((int?)core["alpha_tokens"] ?? 0) + bought.Sum(o => (int)o["price_token"]);
        Outfits(a).Clear();
        foreach (string slot in new[] { "hat_id", "face_id", "chest_id", "legs_id", "cloak_id", "pet_id" }) {
            core[slot] = null;
        }
        Dressed(a);
        return GameServer.Ok(new { alpha_tokens = core["alpha_tokens"] });
    }

    #endregion
}
