// Game-server stand-in: the player.* routes of the character panels (items, gear, unit cards, ranks, talents, grimoire, crafting).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

// The client applies these actions itself first. Each route checks the client's own rule on the
// player's state and applies it, or refuses with a $key and the server's copy of what the client
// changed (items, unit, units, cards, currencies), which the client puts back.
public static class PanelRoutes {
    static readonly Random random = new Random();

    // MyUnitsController.maxCards, MyCardsController.rankUpCost, PlayerUnit.talentUpcost.
    const int maxCards = 30;
    const int rankUpCost = 5;
    static readonly Dictionary<int, int[]> talentUpcost = new Dictionary<int, int[]> {
        { 1, new[] { 1, 3, 5, 7, 10 } },
        { 2, new[] { 2, 5 } },
        { 4, new[] { 4, 6 } },
    };
    static readonly string[] resources = { "HP", "AP", "MP" };

    #region items

    // {unit_id, player_item_id}: a recovery or buff item used on a unit. A temporary buff replaces
    // the one of the same subtype; a fixed buff adds to the unit's permanent buffs; a heal adds its
    // value to the resource, as PlayerUnit.TakeHeal (the maximum as the battle computes it, with the
    // unit's permanent buffs).
    [Route("player.useItemUnit")]
    static JObject UseItemUnit(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        JObject row = Item(me, (int)data["player_item_id"]);
        var back = new { items = Items(me), unit };
        if (unit == null) {
            return GameServer.Fail("$unit_not_found", back);
        }
        if (row == null || (int)row["qty"] <= 0) {
            return GameServer.Fail("$item_not_found", back);
        }
        JObject item = Row("item", (int)row["item_id"]);
        JObject core = (JObject)unit["core"];
        JObject stats = (JObject)Battle.NewPack(unit, 0)["liveStats"];
        var effects = GameServer.Table("item_effect").Where(e => (int)e["item_id"] == (int)item["id"]).ToList();
        switch ((string)item["type"]) {
            case "BUFF_TEMP":
                JObject buffs = (JObject)core["temp_buffs"];
                foreach (JProperty buff in buffs.Properties().ToList()) {
                    if ((string)Row("item", int.Parse(buff.Name))["subtype"] == (string)item["subtype"]) {
                        buff.Remove();
                    }
                }
                buffs[(string)item["id"]] = item["effect_duration"];
                break;
            case "RECOVER":
            case "BUFF_FIXED":
                JObject perm = (JObject)core["perm_buffs"];
                foreach (JToken e in effects) {
                    string atr = (string)e["atr"];
                    if (resources.Contains(atr)) {
                        float max = (int)stats["MAX_" + atr] + ((int?)perm["max_" + atr.ToLower()] ?? 0);
                        float pr = (float)core["pr_" + atr.ToLower()];
                        core["pr_" + atr.ToLower()] = Math.Clamp(((int)Math.Round(pr * max, MidpointRounding.AwayFromZero) + (int)e["value"]) / max, 0, 1);
                    } else {
                        perm[atr] = ((int?)perm[atr] ?? 0) + (int)e["value"];
                    }
                }
                break;
            default:
                return GameServer.Fail("$item_bad_effect", back);
        }
        Take(row, 1);
        NpcRoutes.UpdateItemGoals(me);
        return GameServer.Ok();
    }

    // {player_item_id}: a teleport scroll. The player is moved to the warp cell of the scroll's map
    // and told to warp there.
    [Route("player.useItem")]
    static JObject UseItem(Session session, JObject data) {
        Account me = session.account;
        JObject row = Item(me, (int)data["player_item_id"]);
        var back = new { items = Items(me) };
        if (row == null || (int)row["qty"] <= 0) {
            return GameServer.Fail("$item_not_found", back);
        }
        JToken effect = GameServer.Table("item_effect").FirstOrDefault(e => (int)e["item_id"] == (int)row["item_id"] && (string)e["atr"] == "TELEPORT");
        JObject map = effect == null ? null : Row("map", (int)effect["value"]);
        if (map == null) {
            return GameServer.Fail("$item_bad_effect", back);
        }
        // A dungeon's map is reached only from inside that dungeon.
        int dungeon_id = (int)map["dungeon_id"];
        if (dungeon_id != 0 && (int)Row("map", me.MapId)["dungeon_id"] != dungeon_id) {
            return GameServer.Fail("$teleport_needs_dungeon", back);
        }
        Take(row, 1);
        me.core["current_map"] = map["id"];
        me.core["current_cell"] = map["warp_cell"];
        session.Push("world.warp", new JObject { ["map_id"] = map["id"], ["cell"] = map["warp_cell"], ["mode"] = "teleport" });
        NpcRoutes.UpdateItemGoals(me);
        return GameServer.Ok();
    }

    // {player_item_id}: a recipe item teaches its locked recipe and is used up.
    [Route("player.learnRecipe")]
    static JObject LearnRecipe(Session session, JObject data) {
        Account me = session.account;
        JObject row = Item(me, (int)data["player_item_id"]);
        var back = new { items = Items(me) };
        if (row == null || (int)row["qty"] <= 0) {
            return GameServer.Fail("$item_not_found", back);
        }
        int recipe_id = (int)Row("item", (int)row["item_id"])["unlock_recipe_id"];
        if (recipe_id == 0) {
            return GameServer.Fail("$recipe_bad_item", back);
        }
        JObject recipe = Row("profession_recipe", recipe_id);
        if (recipe == null) {
            return GameServer.Fail("$recipe_not_found", back);
        }
        if (!(bool)recipe["locked"] || Learned(me, recipe_id)) {
            return GameServer.Fail("$recipe_already_unlocked", back);
        }
        ((JArray)me.player["recipes"]).Add(new JObject { ["id"] = GameServer.NextId(), ["player_id"] = me.id, ["recipe_id"] = recipe_id });
        Take(row, 1);
        NpcRoutes.UpdateItemGoals(me);
        return GameServer.Ok();
    }

    // {player_item_id, qty}: as MyPlayer.RemoveItemQty, a gear piece asked for more than its own
    // stack goes on to the unequipped copies of the same item.
    [Route("player.discardItem")]
    static JObject DiscardItem(Session session, JObject data) {
        Account me = session.account;
        int qty = Math.Abs((int)data["qty"]);
        JObject first = Item(me, (int)data["player_item_id"]);
        if (first == null) {
            return GameServer.Fail("$item_not_found", new { items = Items(me) });
        }
        if ((int)first["qty"] <= 0) {
            return GameServer.Fail("$item_notenough", new { items = Items(me) });
        }
        var rows = new List<JObject> { first };
        if ((string)Row("item", (int)first["item_id"])["category"] == "GEAR") {
            rows.AddRange(Items(me).Cast<JObject>().Where(i => i != first && (int)i["item_id"] == (int)first["item_id"] && ((int?)i["equipped_unit_id"] ?? 0) == 0));
        }
        foreach (JObject row in rows.TakeWhile(r => qty > 0)) {
            int take = Math.Min(qty, (int)row["qty"]);
            Take(row, take);
            qty -= take;
        }
        NpcRoutes.UpdateItemGoals(me);
        return GameServer.Ok();
    }

    // {recipe_id, qty}: each craft uses the recipe's materials and succeeds with the recipe's chance
    // (100%, less 25 points per level the recipe is above the profession); each success makes one
    // item and gives the profession 10 experience times the recipe's multiplier.
    [Route("player.craftRecipe")]
    static JObject CraftRecipe(Session session, JObject data) {
        Account me = session.account;
        int qty = Math.Max(1, (int)data["qty"]);
        JObject recipe = Row("profession_recipe", (int)data["recipe_id"]);
        if (recipe == null || (bool)recipe["locked"] && !Learned(me, (int)recipe["id"])) {
            return GameServer.Fail("$recipe_not_found");
        }
        JObject profession = (JObject)me.player["professions"].FirstOrDefault(p => (int)p["profession_id"] == (int)recipe["profession_id"]);
        int chance = profession == null ? 0 : Math.Clamp(100 - ((int)recipe["level"] - (int)profession["level"]) * 25, 0, 100);
        if (chance <= 0) {
            return GameServer.Fail("$profession_level_required");
        }
        // As the craft table counts them: the first stack of each material.
        var mats = GameServer.Table("profession_recipe_material").Where(m => (int)m["profession_recipe_id"] == (int)recipe["id"])
            .Select(m => (row: ItemByItemId(me, (int)m["item_id"]), need: (int)m["amount"] * qty)).ToList();
        if (mats.Any(m => m.row == null || (int)m.row["qty"] < m.need)) {
            return GameServer.Fail("$craft_no_materials");
        }
        var removedItems = new JArray();
        foreach (var (row, need) in mats) {
            Take(row, need);
            removedItems.Add(new JObject { ["rtype"] = "ITEM", ["player_item_id"] = row["id"], ["item_id"] = row["item_id"], ["amount"] = row["qty"] });
        }
        int success = Enumerable.Range(0, qty).Count(_ => random.Next(100) < chance);
        var addedItems = new JArray();
        if (success > 0) {
            int item_id = (int)recipe["item_id"];
            JObject made = ItemByItemId(me, item_id);
            if (made == null) {
                made = new JObject { ["id"] = GameServer.NextId(), ["player_id"] = me.id, ["item_id"] = item_id, ["qty"] = 0 };
                Items(me).Add(made);
            }
            made["qty"] = (int)made["qty"] + success;
            addedItems.Add(new JObject { ["rtype"] = "ITEM", ["player_item_id"] = made["id"], ["item_id"] = item_id, ["amount"] = success });
            AddExperience(profession, (int)Math.Round(10 * (float)recipe["exp_multiplier"]) * success);
        }
        NpcRoutes.UpdateItemGoals(me);
        return GameServer.Ok(new { removedItems, addedItems, profession, success, failure = qty - success });
    }

    // Experience per level as DefProfession.GetExpLevel: 100, 300, 600...; the level stops at the
    // profession's maximum.
    public static void AddExperience(JObject profession, int amount) {
        int level = (int)profession["level"];
        int experience = (int)profession["experience"] + amount;
        int max_level = (int)Row("profession", (int)profession["profession_id"])["max_level"];
        while (level < max_level && experience >= 50 * level * (level + 1)) {
            experience -= 50 * level * (level + 1);
            level++;
        }
        profession["level"] = level;
        profession["experience"] = experience;
    }

    #endregion

    #region alpha tasks

    // Counts qty into the alpha tasks of that event (their dstask: "visit_map:10", "gather_item:130",
    // "quest_done:1", "battle_win"): an ADD task adds it, a SET task takes it, up to the task's qttask.
    // A task that gets done pays its reward in tokens.
    public static void CountTask(Account me, string dstask, int qty) {
        foreach (JToken task in GameServer.Table("alpha_task").Where(t => (string)t["dstask"] == dstask)) {
            JToken row = me.player["tasks"].FirstOrDefault(t => (int)t["alpha_task_id"] == (int)task["id"]);
            int before = (int)row["qty"], qttask = (int)task["qttask"];
            int after = Math.Min(qttask, (string)task["tp_event"] == "SET" ? qty : before + qty);
            if (after == before) continue;
            row["qty"] = after;
            me.session?.Push("player.alphaTask", row);
            if (after == qttask) {
                me.core["alpha_tokens"] = ((int?)me.core["alpha_tokens"] ?? 0) + (int)task["reward"];
                me.session?.Push("player.alphaTokens", new JObject { ["alpha_tokens"] = me.core["alpha_tokens"] });
            }
        }
    }

    #endregion

    #region gear

    // {unit_id, slot, player_item_id}: as MyPlayer.EquipGear and PlayerUnit.EquipItem. The slot's
    // old gear (and a two-handed item's other hand) comes off; each gear card it took away is
    // replaced by the new item's card; a consumable brings its cards into the deck.
    [Route("player.equipGear")]
    static JObject EquipGear(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        JObject row = Item(me, (int)data["player_item_id"]);
        var back = new { items = Items(me), unit };
        if (unit == null) {
            return GameServer.Fail("$unit_not_found", back);
        }
        if (row == null) {
            return GameServer.Fail("$item_not_found", back);
        }
        JObject item = Row("item", (int)row["item_id"]);
        bool consumable = (string)item["type"] == "GCONSUMABLE";
        if (!consumable && ((int?)row["equipped_unit_id"] ?? 0) != 0) {
            return GameServer.Fail("$item_inuse", back);
        }
        if ((int)unit["core"]["level"] < (int)item["required_level"]) {
            return GameServer.Fail("$unit_not_level@" + item["required_level"], back);
        }
        string slot = (string)data["slot"];
        int removed = Unequip(me, unit, slot);
        if ((bool)item["twohanded"]) {
            Unequip(me, unit, "HAND2");
        }
        unit["core"]["gears"][slot] = row["id"];
        row["equipped_unit_id"] = unit["core"]["id"];
        if ((string)item["bound_type"] == "BOE") {
            row["bound"] = true;
        }
        var cardIds = GameServer.Table("item_card").Where(ic => (int)ic["item_id"] == (int)item["id"]).Select(ic => (int)ic["card_id"]).ToList();
        if (consumable) {
            foreach (int card_id in cardIds.Where(_ => DeckSize(unit) < maxCards)) {
                AddUnitCard(unit, card_id, "GEAR", 1);
            }
        } else {
            for (int i = 0; i < removed && cardIds.Count > 0; i++) {
                AddUnitCard(unit, cardIds[0], "GEAR", 1);
            }
        }
        return GameServer.Ok();
    }

    // {unit_id, slot}
    [Route("player.unequipGear")]
    static JObject UnequipGear(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        var back = new { items = Items(me), unit };
        if (unit == null) {
            return GameServer.Fail("$unit_not_found", back);
        }
        int id = (int?)unit["core"]["gears"][(string)data["slot"]] ?? 0;
        if (id == 0 || Item(me, id) == null) {
            return GameServer.Fail("$item_not_found", back);
        }
        Unequip(me, unit, (string)data["slot"]);
        return GameServer.Ok();
    }

    // Takes the slot's gear off and drops the gear cards the unit's remaining gear no longer
    // allows. Returns how many cards were dropped.
    static int Unequip(Account me, JObject unit, string slot) {
        JObject gears = (JObject)unit["core"]["gears"];
        int id = (int?)gears[slot] ?? 0;
        if (id == 0) {
            return 0;
        }
        JObject row = Item(me, id);
        if (row != null) {
            row["equipped_unit_id"] = 0;
        }
        gears.Remove(slot);
        int removed = 0;
        JArray cards = (JArray)unit["cards"];
        foreach (int card_id in cards.Where(c => (string)c["skill_type"] == "GEAR").Select(c => (int)c["card_id"]).Distinct().ToList()) {
            int limit = GearCardLimit(me, unit, card_id);
            if (limit < 0) {
                continue;
            }
            var extra = cards.Where(c => (string)c["skill_type"] == "GEAR" && (int)c["card_id"] == card_id).Skip(limit).ToList();
            extra.ForEach(c => c.Remove());
            removed += extra.Count;
        }
        return removed;
    }

    // As PlayerUnit.GetCardLimit for gear cards: the sum of max_card over the unit's gear that
    // gives the card; -1 (no limit) when that sum is 0 or a consumable gives it; 0 when no gear
    // gives it any more.
    static int GearCardLimit(Account me, JObject unit, int card_id) {
        var itemIds = unit["core"]["gears"].Values().Select(id => Item(me, (int)id)).Where(r => r != null).Select(r => (int)r["item_id"]);
        var itemCards = GameServer.Table("item_card").Where(ic => (int)ic["card_id"] == card_id && itemIds.Contains((int)ic["item_id"])).ToList();
        if (itemCards.Count == 0) {
            return 0;
        }
        if (itemCards.Any(ic => (string)Row("item", (int)ic["item_id"])["type"] == "GCONSUMABLE")) {
            return -1;
        }
        int max = itemCards.Sum(ic => (int)ic["max_card"]);
        return max == 0 ? -1 : max;
    }

    #endregion

    #region unit cards

    // {unit_id, skill_type, qty, card_id, rank}: as PlayerUnit.EquipCardClass/Gear/Grimoire. The
    // deck holds up to 30 cards; a class card needs a rank; a gear card, gear that gives it, and a
    // grimoire card, a free copy in the player's grimoire.
    [Route("player.equipCard")]
    static JObject EquipCard(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        string skill_type = (string)data["skill_type"];
        var back = new { unit, cards = skill_type == "GRIMORY" ? Cards(me) : null };
        if (unit == null) {
            return GameServer.Fail("$unit_not_found", back);
        }
        int card_id = (int)data["card_id"];
        int rank = (int)data["rank"];
        int qty = skill_type == "CLASS" ? Math.Max(1, (int)data["qty"]) : 1;
        if (DeckSize(unit) + qty > maxCards) {
            return GameServer.Fail("$unit_deck_maxsize", back);
        }
        string error = null;
        int count = ((JArray)unit["cards"]).Count(c => (int)c["card_id"] == card_id && (int)c["rank"] == rank);
        if (skill_type == "CLASS") {
            rank = (int?)unit["core"]["ranks"][card_id.ToString()] ?? 0;
            if (!GameServer.Table("job_skill").Any(js => (int)js["job_id"] == (int)unit["core"]["job_id"] && (int)js["card_id"] == card_id) || rank == 0) {
                error = "$skill_not_found";
            }
        } else if (skill_type == "GEAR") {
            int limit = GearCardLimit(me, unit, card_id);
            if (limit == 0) {
                error = "$skill_not_found";
            } else if (limit > 0 && count >= limit) {
                error = "$deck_max_samecard";
            }
        } else {
            JObject pCard = PlayerCard(me, card_id, rank);
            if (pCard == null) {
                error = "$pcard_not_found";
            } else if (count >= (int)pCard["qty"] - GrimoireCount(me, card_id, rank, unit)) {
                error = "$deck_max_samecard";
            }
        }
        if (error != null) {
            return GameServer.Fail(error, back);
        }
        for (int i = 0; i < qty; i++) {
            AddUnitCard(unit, card_id, skill_type, rank);
        }
        return GameServer.Ok();
    }

    // {unit_id, skill_type, card_id, rank}: one copy of that card and rank leaves the deck.
    [Route("player.unequipCard")]
    static JObject UnequipCard(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        var back = new { unit, cards = (string)data["skill_type"] == "GRIMORY" ? Cards(me) : null };
        JToken card = unit?["cards"].FirstOrDefault(c => (int)c["card_id"] == (int)data["card_id"] && (int)c["rank"] == (int)data["rank"]);
        if (card == null) {
            return GameServer.Fail(unit == null ? "$unit_not_found" : "$skill_not_found", back);
        }
        card.Remove();
        return GameServer.Ok();
    }

    static void AddUnitCard(JObject unit, int card_id, string skill_type, int rank) {
        ((JArray)unit["cards"]).Add(new JObject {
            ["id"] = GameServer.NextId(), ["player_unit_id"] = unit["core"]["id"], ["card_id"] = card_id, ["rank"] = rank, ["skill_type"] = skill_type,
        });
    }

    // Consumable cards (those an item of type GCONSUMABLE gives) are not counted.
    static int DeckSize(JObject unit) {
        var consumables = GameServer.Table("item_card").Where(ic => (string)Row("item", (int)ic["item_id"])["type"] == "GCONSUMABLE").Select(ic => (int)ic["card_id"]).ToList();
        return unit["cards"].Count(c => !consumables.Contains((int)c["card_id"]));
    }

    #endregion

    #region ranks and talents

    // {unit_id, card_id}: a class card goes one rank up, if the card has that rank, for the rank's
    // cost in points (1, 3, 5); the unit's points are its level less what its ranks cost.
    [Route("player.addCardRank")]
    static JObject AddCardRank(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        if (unit == null) {
            return GameServer.Fail("$unit_not_found");
        }
        int card_id = (int)data["card_id"];
        JObject ranks = (JObject)unit["core"]["ranks"];
        int rank = ((int?)ranks[card_id.ToString()] ?? 0) + 1;
        if (rank > 1 && !GameServer.Table("card_rank").Any(cr => (int)cr["card_id"] == card_id && (int)cr["rank"] >= rank)) {
            return GameServer.Fail("$skill_not_found", new { unit });
        }
        int points = (int)unit["core"]["level"] - ranks.Properties().Sum(p => Enumerable.Range(1, (int)p.Value).Sum(RankCost));
        if (RankCost(rank) > points) {
            return GameServer.Fail("$points_available@" + points, new { unit });
        }
        SetRank(unit, card_id, rank);
        return GameServer.Ok();
    }

    // {unit_id, card_id}: one rank down; at rank 0 the card's class copies leave the deck.
    [Route("player.removeCardRank")]
    static JObject RemoveCardRank(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        if (unit == null) {
            return GameServer.Fail("$unit_not_found");
        }
        int card_id = (int)data["card_id"];
        int rank = (int?)unit["core"]["ranks"][card_id.ToString()] ?? 0;
        if (rank <= 0) {
            return GameServer.Fail("$skill_not_found", new { unit });
        }
        SetRank(unit, card_id, rank - 1);
        return GameServer.Ok();
    }

    static int RankCost(int rank) {
        return rank == 1 ? 1 : rank == 2 ? 3 : rank == 3 ? 5 : int.MaxValue;
    }

    // The class copies in the deck follow the card's rank.
    static void SetRank(JObject unit, int card_id, int rank) {
        unit["core"]["ranks"][card_id.ToString()] = rank;
        var copies = unit["cards"].Where(c => (string)c["skill_type"] == "CLASS" && (int)c["card_id"] == card_id).ToList();
        copies.ForEach(c => {
            if (rank > 0) {
                c["rank"] = rank;
            } else {
                c.Remove();
            }
        });
    }

    // {unit_id, talent_id}: one rank more, up to the talent's ranks, for the next rank's cost; the
    // unit's talent points are its level less what its talents cost.
    [Route("player.addTalent")]
    static JObject AddTalent(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        JObject talent = Row("unit_talent", (int)data["talent_id"]);
        if (unit == null || talent == null) {
            return GameServer.Fail(unit == null ? "$unit_not_found" : "$skill_not_found", new { unit });
        }
        JObject talents = (JObject)unit["core"]["talents"];
        int rank = (int?)talents[(string)talent["id"]] ?? 0;
        if (rank >= (int)talent["ranks"]) {
            return GameServer.Fail("$skill_not_found", new { unit });
        }
        int points = (int)unit["core"]["level"] - talents.Properties().Sum(p => Enumerable.Range(0, (int)p.Value).Sum(r => TalentCost(Row("unit_talent", int.Parse(p.Name)), r)));
        if (TalentCost(talent, rank) > points) {
            return GameServer.Fail("$points_available@" + points, new { unit });
        }
        talents[(string)talent["id"]] = rank + 1;
        return GameServer.Ok();
    }

    // {unit_id, talent_id}
    [Route("player.removeTalent")]
    static JObject RemoveTalent(Session session, JObject data) {
        Account me = session.account;
        JObject unit = Unit(me, (int)data["unit_id"]);
        if (unit == null) {
            return GameServer.Fail("$unit_not_found");
        }
        JObject talents = (JObject)unit["core"]["talents"];
        string id = (string)data["talent_id"];
        int rank = (int?)talents[id] ?? 0;
        if (rank <= 0) {
            return GameServer.Fail("$skill_not_found", new { unit });
        }
        talents[id] = rank - 1;
        return GameServer.Ok();
    }

    static int TalentCost(JObject talent, int rank) {
        int cost = (int)talent["cost"];
        return talentUpcost.TryGetValue(cost, out int[] costs) ? costs[rank] : cost;
    }

    #endregion

    #region grimoire

    // {player_card_id, amount, temp_id}: five copies of an elemental card make one of the next rank.
    // Copies in decks leave them first (lowest unit id first). resolvedIds maps the client's
    // temporary id to the row of the new rank.
    [Route("player.evolveCard")]
    static JObject EvolveCard(Session session, JObject data) {
        Account me = session.account;
        JObject pCard = CardRow(me, (int)data["player_card_id"]);
        int amount = (int)data["amount"];
        string error = GrimoireCheck(pCard, amount * rankUpCost);
        if (error != null) {
            return GameServer.Fail(error, new { cards = Cards(me), units = me.player["units"] });
        }
        TakeCards(me, pCard, amount * rankUpCost);
        int card_id = (int)pCard["card_id"];
        int rank = (int)pCard["rank"] + 1;
        JObject evolved = PlayerCard(me, card_id, rank);
        if (evolved == null) {
            evolved = new JObject { ["id"] = GameServer.NextId(), ["card_id"] = card_id, ["qty"] = 0, ["rank"] = rank };
            ((JArray)me.player["cards"]).Add(evolved);
        }
        evolved["qty"] = (int)evolved["qty"] + amount;
        var resolvedIds = new Dictionary<int, int> { { (int)data["temp_id"], (int)evolved["id"] } };
        return GameServer.Ok(new { resolvedIds });
    }

    // {player_card_id, amount}: copies of an elemental card become essence of its element, 10 per
    // copy at rank 1, times 5 per rank above.
    [Route("player.disenchantCard")]
    static JObject DisenchantCard(Session session, JObject data) {
        Account me = session.account;
        JObject pCard = CardRow(me, (int)data["player_card_id"]);
        int amount = (int)data["amount"];
        string error = GrimoireCheck(pCard, amount);
        if (error != null) {
            return GameServer.Fail(error, new { cards = Cards(me), units = me.player["units"], currencies = me.player["currencies"] });
        }
        TakeCards(me, pCard, amount);
        string element = (string)Row("card", (int)pCard["card_id"])["element"];
        int ivalue = amount * (int)Math.Pow(5, (int)pCard["rank"] - 1) * 10;
        int currency_id = (int)GameServer.Table("currency").First(c => (string)c["code"] == element + "_ESSENCE")["id"];
        JObject currency = (JObject)me.player["currencies"].FirstOrDefault(c => (int)c["currency_id"] == currency_id);
        if (currency == null) {
            currency = new JObject { ["currency_id"] = currency_id, ["qty"] = 0 };
            ((JArray)me.player["currencies"]).Add(currency);
        }
        currency["qty"] = (int)currency["qty"] + ivalue;
        return GameServer.Ok(new { element, ivalue });
    }

    // As MyPlayer.CheckCardForGrimoireAction.
    static string GrimoireCheck(JObject pCard, int qty) {
        if (pCard == null) {
            return "$pcard_not_found";
        }
        if ((int)pCard["qty"] < qty || qty <= 0) {
            return "$pcard_not_enough";
        }
        if ((string)Row("card", (int)pCard["card_id"])["element"] == "NONE") {
            return "$pcard_not_elemental";
        }
        return null;
    }

    // The copies not free take grimoire cards out of decks, lowest unit id first.
    static void TakeCards(Account me, JObject pCard, int qty) {
        int card_id = (int)pCard["card_id"];
        int rank = (int)pCard["rank"];
        int fromUnits = qty - ((int)pCard["qty"] - GrimoireCount(me, card_id, rank, null));
        foreach (JObject unit in me.player["units"].OrderBy(u => (int)u["core"]["id"])) {
            var copies = unit["cards"].Where(c => (string)c["skill_type"] == "GRIMORY" && (int)c["card_id"] == card_id && (int)c["rank"] == rank).Take(Math.Max(0, fromUnits)).ToList();
            copies.ForEach(c => c.Remove());
            fromUnits -= copies.Count;
        }
        pCard["qty"] = (int)pCard["qty"] - qty;
        if ((int)pCard["qty"] <= 0) {
            pCard.Remove();
        }
    }

    // The player's cards, each with its copies in decks (as the client counts them).
    static JArray Cards(Account me) {
        var cards = (JArray)me.player["cards"].DeepClone();
        foreach (JToken c in cards) {
            c["equipped"] = GrimoireCount(me, (int)c["card_id"], (int)c["rank"], null);
        }
        return cards;
    }

    // Grimoire copies of that card and rank in the decks of the player's units but one.
    static int GrimoireCount(Account me, int card_id, int rank, JObject except) {
        return me.player["units"].Where(u => u != except).SelectMany(u => u["cards"])
            .Count(c => (string)c["skill_type"] == "GRIMORY" && (int)c["card_id"] == card_id && (int)c["rank"] == rank);
    }

    #endregion

    #region state

    static JObject Row(string table, int id) {
        return (JObject)GameServer.Table(table).FirstOrDefault(r => (int)r["id"] == id);
    }

    static JArray Items(Account me) {
        return (JArray)me.player["items"];
    }

    static JObject Item(Account me, int player_item_id) {
        return (JObject)Items(me).FirstOrDefault(i => (int)i["id"] == player_item_id);
    }

    static JObject ItemByItemId(Account me, int item_id) {
        return (JObject)Items(me).FirstOrDefault(i => (int)i["item_id"] == item_id);
    }

    // A stack at 0 leaves the inventory.
    static void Take(JObject row, int qty) {
        row["qty"] = (int)row["qty"] - qty;
        if ((int)row["qty"] <= 0) {
            row.Remove();
        }
    }

    static bool Learned(Account me, int recipe_id) {
        return me.player["recipes"].Any(r => (int)r["recipe_id"] == recipe_id);
    }

    static JObject Unit(Account me, int unit_id) {
        return (JObject)me.player["units"].FirstOrDefault(u => (int)u["core"]["id"] == unit_id);
    }

    static JObject CardRow(Account me, int player_card_id) {
        return (JObject)me.player["cards"].FirstOrDefault(c => (int)c["id"] == player_card_id);
    }

    static JObject PlayerCard(Account me, int card_id, int rank) {
        return (JObject)me.player["cards"].FirstOrDefault(c => (int)c["card_id"] == card_id && (int)c["rank"] == rank);
    }

    #endregion
}
