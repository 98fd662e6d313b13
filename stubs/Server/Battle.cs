// Game-server stand-in: a battle, a plain loop that lets it run to its end: turns in CT order, a card's effect applied with the value its data lists, monsters acting plainly, rewards on victory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

// One battle: its players and units on the arena (ServerData/battle.json), the placement phase,
// then turns until one team has no unit standing. Units travel as the client's PackBattleUnit.
public class Battle {
    public class Player {
        public Account account;
        public int team;
        public bool loaded;
        public bool placed;
    }

    public class Unit {
        public JObject pack;
        public Account owner;
        public int team;
        public (int x, int y) cell;
        public bool freeDiscard;
        // The card of each consumable the unit has equipped, with its slot and stack (player_item_id).
        public JArray consumables = new JArray();
        public JObject core => (JObject)pack["core"];
        public JObject battleData => (JObject)pack["battleData"];
        public int id => (int)core["id"];
        public int level => (int)core["level"];
        public int ct { get => (int)battleData["ct"]; set => battleData["ct"] = value; }
        public int Stat(string stat) => (int?)pack["liveStats"][stat] ?? 0;
        public bool alive => (float)core["pr_hp"] > 0;
        public JArray Pile(string name) => (JArray)battleData[name];
    }

    public string id;
    public string kind;
    public List<Player> players = new List<Player>();
    public List<Unit> units = new List<Unit>();
    public bool running;
    public bool ended;
    public Unit current;
    public JArray rolls = new JArray();
    Dictionary<string, Dictionary<int, string>> votes = new Dictionary<string, Dictionary<int, string>>();
    int lastStatus;
    static readonly Random random = new Random();
    static readonly (int x, int y)[] directions = { (1, 0), (-1, 0), (0, 1), (0, -1) };

    public static JObject Data => (JObject)GameServer.ReadData("battle.json");
    static JObject arena;
    static JObject Arena => arena ??= Data;

    #region views

    public Player PlayerOf(Account a) => players.FirstOrDefault(p => p.account == a);

    Unit UnitAt((int x, int y) cell) => units.FirstOrDefault(u => u.cell == cell && !(bool)u.battleData["vanished"]);

    static HashSet<(int x, int y)> cells;
    static HashSet<(int x, int y)> Cells => cells ??= new HashSet<(int x, int y)>(((JArray)Arena["cells"]).Select(c => {
        int[] v = Array.ConvertAll(((string)c).Trim('(', ')').Split(','), int.Parse);
        return (v[0], v[1]);
    }));

    static (int x, int y) Cell(JToken c) => ((int)c["x"], (int)c["y"]);
    static JObject CellJson((int x, int y) c) => new JObject { ["x"] = c.x, ["y"] = c.y, ["z"] = 0 };

    public List<(int x, int y)> Placement(int team) => ((JArray)Arena["placement"][team - 1]).Select(Cell).ToList();

    // The state a player loads the battle scene with.
    public JObject Load(Player p) {
        JObject config = (JObject)Arena["config"].DeepClone();
        config["running"] = running;
        config["units"] = new JArray(((JArray)p.account.player["units"]).Select(u => NewPack((JObject)u, p.team)));
        return GameServer.Ok(new {
            battle_id = id,
            config,
            team_id = p.team,
            dictFloor = Arena["dictFloor"],
            dictOvers = Arena["dictOvers"],
            dictProps = Arena["dictProps"],
            cells = Arena["cells"],
            rgbColor = Arena["rgbColor"],
            placement = running ? new JArray() : new JArray(Placement(p.team).Select(CellJson)),
            units = new JArray(units.Select(u => u.pack)),
            positions = new JObject(units.Select(u => new JProperty(u.id.ToString(), CellJson(u.cell)))),
            turn = running && current != null ? TurnData(p) : null,
        });
    }

    // With more than one player, each sees who is in the battle and who has ended placement.
    public void PushParty() {
        if (players.Count < 2) return;
        Push("party", new JObject { ["players"] = new JArray(players.Select(p => new JObject {
            ["core"] = p.account.core, ["status"] = p.placed ? "Ready" : "Placing",
        })) });
    }

    void Push(string action, JToken data) {
        foreach (Player p in players.Where(p => p.loaded && p.account.session != null)) {
            p.account.session.Push("battle." + action, data);
        }
    }

    #endregion

    #region units

    // A unit as the battle sends it: stats from its job and level as the client computes them.
    public static JObject NewPack(JObject unit, int team) {
        JObject core = (JObject)unit["core"].DeepClone();
        JObject job = (JObject)GameServer.Table("job").First(j => (int)j["id"] == (int)core["job_id"]);
        int level = (int)core["level"];
        double growth = Math.Pow(1.1, level - 1);
        var stats = new JObject();
        foreach (string atr in new[] { "vit", "sta", "wis", "str", "dex", "int", "spr" }) {
            stats[atr.ToUpper()] = Round((int)job["atr_" + atr] * growth);
        }
        stats["MAX_HP"] = (int)stats["VIT"] * 5;
        stats["MAX_AP"] = (int)stats["STA"] * 5;
        stats["MAX_MP"] = (int)stats["WIS"] * 5;
        stats["MOVE"] = job["move"];
        stats["SPD"] = job["spd"];
        stats["AGGRO"] = job["aggro"];
        stats["CRITCHANCE"] = 5;
        return new JObject {
            ["core"] = core,
            ["growth"] = 1,
            ["liveStats"] = stats,
            ["battleData"] = new JObject {
                ["team"] = new JObject { ["id"] = team }, ["ct"] = 0, ["facing"] = team == 1 ? "BR" : "FL",
                ["statusEffects"] = new JArray(), ["cards"] = new JArray(), ["hand"] = new JArray(),
                ["graveyard"] = new JArray(), ["voided"] = new JArray(), ["vanished"] = false,
            },
            ["unitTag"] = (int?)core["player_id"] > 0 ? "PLAYER" : "MONSTER",
            ["job"] = new JObject { ["id"] = job["id"], ["code"] = job["code"] },
        };
    }

    static int Round(double v) => (int)Math.Round(v, MidpointRounding.AwayFromZero);

    // The deck: the unit's cards in order, then two Walk cards, each with its card data; the first
    // five make the hand.
    Unit AddUnit(JObject pack, JArray cards, Account owner, int team, (int x, int y) cell) {
        var unit = new Unit { pack = pack, owner = owner, team = team, cell = cell };
        JArray deck = unit.Pile("cards");
        foreach (int card_id in cards.Select(c => (int)c).Concat(new[] { 1, 1 })) {
            deck.Add(BattleCard(card_id));
        }
        units.Add(unit);
        return unit;
    }

    static JObject BattleCard(int card_id) {
        return new JObject {
            ["core"] = new JObject { ["id"] = GameServer.NextId(), ["card_id"] = card_id, ["amount"] = 1, ["cooldown"] = 0 },
            ["changes"] = new JObject { ["freeAction"] = false, ["halfCost"] = false, ["confusionCost"] = 0 },
            ["card"] = new JObject {
                ["core"] = CardRow(card_id).DeepClone(), ["rank"] = 1,
                ["effects"] = new JArray(GameServer.Table("card_effect").Where(e => (int)e["card_id"] == card_id).OrderBy(e => (int)e["id"]).Select(e => e.DeepClone())),
            },
        };
    }

    static bool IsConsumable(int item_id) => (string)GameServer.Table("item").First(i => (int)i["id"] == item_id)["type"] == "GCONSUMABLE";

    static JObject ItemOf(Account a, int player_item_id) => ((JArray)a.player["items"]).Cast<JObject>().FirstOrDefault(i => (int)i["id"] == player_item_id);

    // The cards the consumables in the unit's slots CONSUMABLE1 and CONSUMABLE2 give.
    static JArray Consumables(Account a, JObject unit) {
        var list = new JArray();
        foreach (string slot in new[] { "CONSUMABLE1", "CONSUMABLE2" }) {
            JObject row = ItemOf(a, (int?)unit["core"]["gears"][slot] ?? 0);
            if (row == null) continue;
            foreach (JToken ic in GameServer.Table("item_card").Where(ic => (int)ic["item_id"] == (int)row["item_id"])) {
                JObject bCard = BattleCard((int)ic["card_id"]);
                bCard["core"]["slot_name"] = slot;
                bCard["core"]["player_item_id"] = row["id"];
                list.Add(bCard);
            }
        }
        return list;
    }

    // The consumables with their amount: what is left of the stack the player's units share.
    static JArray Stock(Unit unit) {
        foreach (JToken c in unit.consumables) {
            c["core"]["amount"] = (int?)ItemOf(unit.owner, (int)c["core"]["player_item_id"])?["qty"] ?? 0;
        }
        return unit.consumables;
    }

    public void AddMonster(int job_id, int level, (int x, int y) cell) {
        JObject pack = NewPack(new JObject { ["core"] = new JObject {
            ["id"] = GameServer.NextId(), ["player_id"] = 0, ["job_id"] = job_id, ["level"] = level,
            ["pr_hp"] = 1, ["pr_ap"] = 1, ["pr_mp"] = 1,
        } }, 2);
        var cards = new JArray(GameServer.Table("job_skill").Where(js => (int)js["job_id"] == job_id && (int)js["card_id"] != 1)
            .OrderBy(js => (int)js["order"]).Select(js => js["card_id"]));
        AddUnit(pack, cards, null, 2, cell);
    }

    public string Place(Player p, int unit_id, (int x, int y) cell) {
        if (running || p.placed) return "$placement_place";
        JObject unit = ((JArray)p.account.player["units"]).Cast<JObject>().FirstOrDefault(u => (int)u["core"]["id"] == unit_id);
        if (unit == null) return "$unit_not_found";
        if (!Placement(p.team).Contains(cell) || UnitAt(cell) != null) return "$failed_to_place_unit";
        int picks = (int)Arena["config"]["picksPerPlayer"];
        Unit there = units.FirstOrDefault(u => u.id == unit_id);
        if (there == null && units.Count(u => u.owner == p.account) >= picks) return "$placement_limit@" + picks;
        if (there != null) units.Remove(there);
        // A consumable's card is used from its slot, not drawn from the deck.
        var consumableCards = GameServer.Table("item_card").Where(ic => IsConsumable((int)ic["item_id"])).Select(ic => (int)ic["card_id"]).ToList();
        JArray cards = new JArray(unit["cards"].Select(c => c["card_id"]).Where(c => !consumableCards.Contains((int)c)));
        Unit added = AddUnit(NewPack(unit, p.team), cards, p.account, p.team, cell);
        added.consumables = Consumables(p.account, unit);
        Push("placed", new JObject { ["unit"] = added.pack, ["cell"] = CellJson(cell) });
        return null;
    }

    public string Unplace(Player p, int unit_id) {
        Unit unit = units.FirstOrDefault(u => u.id == unit_id && u.owner == p.account);
        if (running || p.placed || unit == null) return "$failed_to_place_unit";
        units.Remove(unit);
        Push("unplaced", new JObject { ["unit_id"] = unit_id });
        return null;
    }

    // Once every player has ended placement the battle runs; a team with no unit has lost.
    public void EndPlacement(Player p) {
        p.placed = true;
        PushParty();
        if (players.Any(x => !x.placed)) return;
        running = true;
        if (!CheckEnd()) NextTurn();
    }

    #endregion

    #region turns

    JObject TurnData(Player p) {
        var data = new JObject {
            ["unit_id"] = current.id,
            ["order"] = Order(),
            ["turn_time"] = Arena["config"]["turn_time"],
        };
        if (current.owner == p.account) {
            data["hand"] = current.Pile("hand");
            data["consumables"] = Stock(current);
        }
        return data;
    }

    // Units standing by the ticks each needs to reach 100 CT, the current one first; the fallen last.
    JArray Order() {
        List<Unit> standing = units.Where(u => u.alive).OrderBy(u => u == current ? -1 : Ticks(u)).ToList();
        List<Unit> all = standing.Concat(units.Where(u => !u.alive && !(bool)u.battleData["vanished"])).ToList();
        return new JArray(all.Select((u, i) => new JObject { ["order"] = i, ["unit_id"] = u.id, ["ct"] = u.ct }));
    }

    int Ticks(Unit u) => (int)Math.Ceiling(Math.Max(0, 100 - u.ct) / (double)Math.Max(1, u.Stat("SPD")));

    // CT grows by each unit's SPD until one reaches 100; its turn starts with a full hand. Monsters
    // act at once, so the loop runs until a player's unit has the turn or the battle is over.
    void NextTurn() {
        while (!ended) {
            List<Unit> standing = units.Where(u => u.alive).ToList();
            Unit next = standing.OrderBy(Ticks).First();
            int ticks = Ticks(next);
            standing.ForEach(u => u.ct = Math.Min(100, u.ct + ticks * u.Stat("SPD")));
            next.ct = 100;
            current = next;
            next.freeDiscard = true;
            Draw(next, 5 - next.Pile("hand").Count);
            // A fifth of AP and MP comes back at each turn.
            SetResource(next, "ap", Resource(next, "ap") + next.Stat("MAX_AP") / 5);
            SetResource(next, "mp", Resource(next, "mp") + next.Stat("MAX_MP") / 5);
            Push("action", new JObject { ["caster_id"] = next.id, ["card_id"] = 0, ["cell"] = CellJson(next.cell), ["actions"] = new JArray(), ["results"] = Results(new[] { next }) });
            foreach (Player p in players.Where(p => p.loaded && p.account.session != null)) {
                p.account.session.Push("battle.turn", TurnData(p));
            }
            if (next.owner != null) return;
            ActPlainly(next);
            if (!ended) Rest(next, next.battleData["facing"].ToString());
        }
    }

    void Draw(Unit unit, int count) {
        JArray deck = unit.Pile("cards");
        JArray hand = unit.Pile("hand");
        for (int i = 0; i < count; i++) {
            if (deck.Count == 0) {
                JArray graveyard = unit.Pile("graveyard");
                foreach (JToken c in graveyard.ToList()) deck.Add(c);
                graveyard.Clear();
            }
            if (deck.Count == 0) return;
            JToken card = deck[0];
            deck.RemoveAt(0);
            hand.Add(card);
        }
    }

    // The turn is passed: the unit rests and the next one has the turn.
    public void EndTurn(Unit unit, string facing) {
        Rest(unit, facing);
        NextTurn();
    }

    // Passing keeps half the CT left; status effects and consumables' cooldowns count a turn down
    // and end at 0.
    void Rest(Unit unit, string facing) {
        unit.battleData["facing"] = facing;
        unit.ct = unit.ct / 2;
        foreach (JToken c in unit.consumables.Where(c => (int)c["core"]["cooldown"] > 0)) {
            c["core"]["cooldown"] = (int)c["core"]["cooldown"] - 1;
        }
        var actions = new JArray { new JObject { ["unit_id"] = unit.id, ["facing"] = facing } };
        JArray effects = unit.Pile("statusEffects");
        foreach (JObject se in effects.Cast<JObject>().ToList()) {
            se["duration"] = (int)se["duration"] - 1;
            if ((int)se["duration"] > 0) continue;
            effects.Remove(se);
            actions.Add(se);
        }
        Push("action", new JObject { ["caster_id"] = unit.id, ["card_id"] = 0, ["cell"] = CellJson(unit.cell), ["actions"] = actions, ["results"] = Results(new[] { unit }) });
    }

    public string Discard(Unit unit, int card_id) {
        JToken card = unit.Pile("hand").FirstOrDefault(c => (int)c["core"]["id"] == card_id);
        if (card == null) return "$card_not_found";
        int cost = unit.freeDiscard ? 0 : (int)CardRow(card)["cost_ct"] / 2;
        if (cost > unit.ct) return "$cardwarning_CT";
        unit.ct -= cost;
        unit.freeDiscard = false;
        unit.Pile("hand").Remove(card);
        unit.Pile("graveyard").Add(card);
        Push("action", new JObject { ["caster_id"] = unit.id, ["card_id"] = 0, ["cell"] = CellJson(unit.cell), ["actions"] = new JArray(), ["results"] = Results(new[] { unit }) });
        return null;
    }

    #endregion

    #region cards

    static JObject CardRow(JToken battleCard) => CardRow((int)battleCard["core"]["card_id"]);
    static JObject CardRow(int card_id) => (JObject)GameServer.Table("card").First(c => (int)c["id"] == card_id);

    static int ResourceCost(Unit unit, JObject card) {
        double cost = (double)card["cost_value"];
        for (int i = 1; i < unit.level; i++) cost *= 1.095;
        return Round(cost);
    }

    static int Distance((int x, int y) a, (int x, int y) b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);

    static bool InRange(JObject card, (int x, int y) from, (int x, int y) to) {
        int dx = Math.Abs(to.x - from.x), dy = Math.Abs(to.y - from.y);
        string style = (string)card["range_style"];
        int dist = style == "SQUARE" ? Math.Max(dx, dy) : dx + dy;
        if (style == "LINE" && dx != 0 && dy != 0) return false;
        return dist >= (int)card["range_min"] && dist <= (int)card["range_max"];
    }

    // The cells a card hits around its target, as the client shows them.
    static List<(int x, int y)> Area(JObject card, (int x, int y) from, (int x, int y) target) {
        string[] aoe = ((string)card["cells_affected"] ?? "cell").Split(':');
        (int x, int y) dir = (Math.Sign(target.x - from.x), Math.Sign(target.y - from.y));
        bool straight = (dir.x == 0) != (dir.y == 0);
        var list = new List<(int x, int y)>();
        if (aoe[0] == "star") {
            int n = int.Parse(aoe[1]);
            for (int dx = -n; dx <= n; dx++)
                for (int dy = -n; dy <= n; dy++)
                    if (Math.Abs(dx) + Math.Abs(dy) <= n) list.Add((target.x + dx, target.y + dy));
        } else if (aoe[0] == "line" && straight) {
            for (int i = 1; i <= (int)card["range_max"]; i++) list.Add((from.x + dir.x * i, from.y + dir.y * i));
        } else if (aoe[0] == "cleave" && straight) {
            list.Add(target);
            list.Add((target.x - dir.y, target.y + dir.x));
            list.Add((target.x + dir.y, target.y - dir.x));
        } else {
            list.Add(target);
        }
        return list;
    }

    // The cells a unit walks to in at most MOVE steps, over free cells of the arena.
    Dictionary<(int x, int y), int> Reach(Unit unit) {
        var reach = new Dictionary<(int x, int y), int>();
        var frontier = new List<(int x, int y)> { unit.cell };
        for (int step = 1; step <= unit.Stat("MOVE"); step++) {
            var next = new List<(int x, int y)>();
            foreach (var c in frontier) {
                foreach (var d in directions) {
                    var to = (c.x + d.x, c.y + d.y);
                    if (to == unit.cell || reach.ContainsKey(to) || !Cells.Contains(to) || UnitAt(to) != null) continue;
                    reach[to] = step;
                    next.Add(to);
                }
            }
            frontier = next;
        }
        return reach;
    }

    // A card cast by a unit on a cell. A consumable is cast from its slot: it takes one of the
    // stack and starts its cooldown. A meta card is cast on the caster with the cards of the hand
    // it picks, as many as its range. Each effect of the card applies its listed value to the
    // units of the area its team filter lets it hit (or to the caster); the outcome goes to every
    // player as one action push.
    public string Cast(Unit caster, int card_id, (int x, int y) cell, List<int> picks = null) {
        JToken battleCard = caster.Pile("hand").FirstOrDefault(c => (int)c["core"]["id"] == card_id);
        JToken consumable = battleCard == null ? Stock(caster).FirstOrDefault(c => (int)c["core"]["id"] == card_id) : null;
        battleCard ??= consumable;
        if (battleCard == null) return "$card_not_found";
        JObject card = CardRow(battleCard);
        string costType = ((string)card["cost_type"] ?? "").ToLower();
        int costCT = (int)card["cost_ct"];
        int resourceCost = ResourceCost(caster, card);
        if ((int?)consumable?["core"]["amount"] <= 0) return "$item_notenough";
        if ((int)battleCard["core"]["cooldown"] > 0) return "$cardwarning_CD";
        if (costCT > caster.ct) return "$cardwarning_CT";
        if (costType != "" && resourceCost > Resource(caster, costType)) return "$cardwarning_" + costType.ToUpper();
        bool move = (string)card["main_type"] == "move";
        var picked = new List<JToken>();
        if ((string)card["main_type"] == "meta") {
            picked = caster.Pile("hand").Where(c => c != battleCard && picks != null && picks.Contains((int)c["core"]["id"])).ToList();
            if (picked.Count != (picks?.Distinct().Count() ?? 0)) return "$card_not_found";
            if (picked.Count < (int)card["range_min"] || picked.Count > (int)card["range_max"] || cell != caster.cell) return "$out_of_range";
        } else if (move ? !Reach(caster).ContainsKey(cell) : !InRange(card, caster.cell, cell) || !Cells.Contains(cell)) return "$out_of_range";

        caster.ct -= costCT;
        if (costType != "") SetResource(caster, costType, Resource(caster, costType) - resourceCost);
        if (consumable != null) {
            consumable["core"]["cooldown"] = card["cooldown"];
            JObject row = ItemOf(caster.owner, (int)consumable["core"]["player_item_id"]);
            row["qty"] = (int)row["qty"] - 1;
            caster.owner.session?.Push("player.item", row);
        } else {
            caster.Pile("hand").Remove(battleCard);
            caster.Pile("graveyard").Add(battleCard);
        }
        var actions = new JArray();
        var touched = new List<Unit> { caster };
        List<Unit> inArea = Area(card, caster.cell, cell).Select(UnitAt).Where(u => u != null).ToList();
        bool drew = false;
        foreach (JObject fx in GameServer.Table("card_effect").Where(e => (int)e["card_id"] == (int)card["id"]).OrderBy(e => (int)e["id"])) {
            string effect = (string)fx["effect"];
            int value = (int)fx["value"];
            int team_only = (int)fx["team_only"];
            List<Unit> hits = (string)fx["exec_on"] == "caster" ? new List<Unit> { caster } : inArea.Where(u =>
                (u.alive ? (bool)fx["hit_living"] : (bool)fx["hit_dead"])
                && (team_only != 1 || u.team == caster.team) && (team_only != 2 || u.team != caster.team)).ToList();
            var act = new JObject { ["caster_id"] = caster.id, ["card_effect_id"] = fx["id"], ["effect"] = effect };
            if (effect == "moveto") {
                caster.cell = cell;
                actions.Add(new JObject(act) { ["unit_id"] = caster.id, ["position"] = CellJson(cell) });
            } else if (effect.StartsWith("summon:")) {
                if (UnitAt(cell) != null) continue;
                JObject summon = NewPack(new JObject { ["core"] = new JObject {
                    ["id"] = GameServer.NextId(), ["player_id"] = caster.core["player_id"], ["job_id"] = int.Parse(effect.Substring(7).Split(',')[0]),
                    ["level"] = caster.level, ["pr_hp"] = 1, ["pr_ap"] = 1, ["pr_mp"] = 1, ["summon"] = true, ["summoner_id"] = caster.id,
                } }, caster.team);
                AddUnit(summon, new JArray(), caster.owner, caster.team, cell);
                actions.Add(new JObject(act) { ["unit_id"] = summon["core"]["id"], ["summoner_id"] = caster.id, ["summon"] = summon, ["position"] = CellJson(cell) });
            } else if (effect == "card:draw") {
                Draw(caster, value);
                drew = true;
            } else if (effect == "card:redraw") {
                foreach (JToken c in picked) {
                    caster.Pile("hand").Remove(c);
                    caster.Pile("graveyard").Add(c);
                }
                Draw(caster, picked.Count * value);
                drew = true;
            } else {
                foreach (Unit u in hits) {
                    touched.Add(u);
                    JObject hit = new JObject(act) { ["unit_id"] = u.id, ["team_id"] = u.team, ["value"] = value };
                    if (effect == "damage:hp") {
                        SetResource(u, "hp", Resource(u, "hp") - value);
                        hit["type"] = "damage"; hit["atr"] = "hp"; hit["damage"] = value; hit["prAfter"] = u.core["pr_hp"];
                    } else if (effect == "heal:hp") {
                        SetResource(u, "hp", Resource(u, "hp") + value);
                        hit["type"] = "heal"; hit["atr"] = "hp"; hit["heal"] = value; hit["prAfter"] = u.core["pr_hp"];
                    } else if ((int)fx["duration"] > 0) {
                        hit["type"] = "status"; hit["id"] = "se" + (++lastStatus); hit["duration"] = fx["duration"];
                        hit["stat"] = effect.StartsWith("stat:") ? effect.Substring(5) : "";
                        u.Pile("statusEffects").Add(hit);
                    } else continue;
                    actions.Add(hit);
                }
            }
        }
        Push("action", new JObject { ["caster_id"] = caster.id, ["card_id"] = card["id"], ["cell"] = CellJson(cell), ["actions"] = actions, ["results"] = Results(touched) });
        if ((drew || consumable != null) && caster.owner?.session != null) {
            caster.owner.session.Push("battle.cards", new JObject { ["hand"] = caster.Pile("hand"), ["consumables"] = Stock(caster) });
        }
        CheckEnd();
        return null;
    }

    static int Resource(Unit u, string atr) => Round((float)u.core["pr_" + atr] * u.Stat("MAX_" + atr.ToUpper()));

    static void SetResource(Unit u, string atr, int value) {
        int max = Math.Max(1, u.Stat("MAX_" + atr.ToUpper()));
        u.core["pr_" + atr] = Math.Clamp(value / (float)max, 0f, 1f);
    }

    JArray Results(IEnumerable<Unit> list) => new JArray(list.Distinct().Select(u => new JObject {
        ["unit"] = u.pack, ["cards"] = u.Pile("cards"), ["graveyard"] = u.Pile("graveyard"), ["voided"] = u.Pile("voided"),
    }));

    // A monster walks toward the nearest enemy and hits it with its first card that deals damage.
    void ActPlainly(Unit unit) {
        Unit target = units.Where(u => u.team != unit.team && u.alive).OrderBy(u => Distance(u.cell, unit.cell)).FirstOrDefault();
        if (target == null) return;
        JToken Hand(Func<JObject, bool> match) => unit.Pile("hand").FirstOrDefault(c => match(CardRow(c)));
        JToken attack = Hand(c => (string)c["main_type"] == "act" && GameServer.Table("card_effect").Any(e => (int)e["card_id"] == (int)c["id"] && (string)e["effect"] == "damage:hp"));
        JToken walk = Hand(c => (string)c["main_type"] == "move");
        if (attack != null && !InRange(CardRow(attack), unit.cell, target.cell) && walk != null) {
            var best = Reach(unit).Keys.OrderBy(c => InRange(CardRow(attack), c, target.cell) ? 0 : 1).ThenBy(c => Distance(c, target.cell)).FirstOrDefault();
            if (Reach(unit).ContainsKey(best)) Cast(unit, (int)walk["core"]["id"], best);
        }
        if (!ended && attack != null && InRange(CardRow(attack), unit.cell, target.cell)) {
            Cast(unit, (int)attack["core"]["id"], target.cell);
        }
        unit.battleData["facing"] = Facing(unit.cell, target.cell);
    }

    static string Facing((int x, int y) from, (int x, int y) to) {
        int dx = to.x - from.x, dy = to.y - from.y;
        if (Math.Abs(dx) >= Math.Abs(dy)) return dx >= 0 ? "BR" : "FL";
        return dy >= 0 ? "BL" : "FR";
    }

    #endregion

    #region end

    // A team with no unit standing (or none placed) loses; the other wins.
    bool CheckEnd() {
        if (ended) return true;
        List<int> standing = units.Where(u => u.alive).Select(u => u.team).Distinct().ToList();
        if (standing.Count > 1) return false;
        Finish(standing.Count == 1 ? standing[0] : 0);
        return true;
    }

    // The winners' units share experience for the monsters beaten, a roll for each monster's loot,
    // and a PVP match moves fame.
    void Finish(int winner) {
        ended = true;
        running = false;
        List<Unit> beaten = units.Where(u => u.team != winner && u.owner == null).ToList();
        List<Player> winners = players.Where(p => p.team == winner).ToList();
        JObject loot = (JObject)Arena["loot"];
        foreach (Unit m in beaten) {
            JToken item_id = loot[(string)m.core["job_id"]];
            if (item_id == null || winners.Count == 0) continue;
            string roll_id = "roll" + GameServer.NextId();
            votes[roll_id] = new Dictionary<int, string>();
            rolls.Add(new JObject {
                ["id"] = roll_id, ["item"] = new JObject { ["id"] = item_id }, ["amount"] = 1, ["ended"] = false,
                ["counts"] = new JObject(), ["playerIdsThatCanRoll"] = new JArray(winners.Select(p => p.account.id)),
            });
        }
        foreach (Player p in players) {
            bool win = p.team == winner;
            var rewards = new JObject { ["exp"] = new JArray(), ["rolls"] = win ? rolls : new JArray() };
            foreach (Unit u in units.Where(u => u.owner == p.account && !((bool?)u.core["summon"] ?? false))) {
                JObject exp = GrantExp(p.account, u, win ? beaten.Sum(m => m.level) * 30 : 0);
                if (win) ((JArray)rewards["exp"]).Add(exp);
            }
            if (kind == "pvp") rewards["pvp"] = Fame(p.account, win ? 20 : -10);
            p.account.session?.Push("battle.end", new JObject { ["win"] = win, ["rewards"] = rewards });
            if (win) NpcRoutes.BattleWon(p.account, beaten.Select(m => (int)m.core["job_id"]));
        }
    }

    // The unit goes back to the player with its HP, AP and MP; its level walks up through each
    // level's threshold (100 x level plus the one before).
    static JObject GrantExp(Account a, Unit u, int granted) {
        JObject unit = ((JArray)a.player["units"]).Cast<JObject>().First(x => (int)x["core"]["id"] == u.id);
        JObject core = (JObject)unit["core"];
        int level = (int)core["level"], experience = (int)core["experience"];
        var needed = new JArray { Needed(level) };
        int exp = experience + granted, lvl = level;
        while (exp >= Needed(lvl)) {
            exp -= Needed(lvl);
            lvl++;
            needed.Add(Needed(lvl));
        }
        core["level"] = lvl;
        core["experience"] = exp;
        foreach (string atr in new[] { "pr_hp", "pr_ap", "pr_mp" }) core[atr] = u.core[atr];
        a.session?.Push("player.unit", unit);
        return new JObject {
            ["unit_id"] = u.id, ["level"] = level, ["experience"] = experience, ["added"] = granted, ["granted"] = granted,
            ["needed"] = needed, ["gains"] = new JArray(),
        };
    }

    static int Needed(int level) => level <= 0 ? 0 : 100 * level + Needed(level - 1);

    // Fame is 0-100 per rank; what passes 100 (or falls below 0 above rank 1) carries to the next
    // rank (or the one before).
    static JObject Fame(Account a, int added) {
        JObject before = (JObject)a.core.DeepClone();
        int fame = ((int?)a.core["pvp_fame"] ?? 0) + added, rank = (int?)a.core["pvp_level"] ?? 1;
        if (fame >= 100) { fame -= 100; rank++; }
        if (fame < 0) { fame = rank > 1 ? fame + 100 : 0; if (rank > 1) rank--; }
        a.core["pvp_fame"] = fame;
        a.core["pvp_level"] = rank;
        return new JObject { ["core"] = before, ["added"] = added };
    }

    // A vote on a roll; once every player who may roll has voted, need beats greed and the highest
    // roll of 1-100 wins the item.
    public string Vote(Player p, string roll_id, string action) {
        if (!votes.TryGetValue(roll_id, out var vote)) return "$roll_not_found";
        JObject roll = (JObject)rolls.First(r => (string)r["id"] == roll_id);
        if ((bool)roll["ended"] || vote.ContainsKey(p.account.id)) return "$roll_not_found";
        vote[p.account.id] = action;
        Push("roll", new JObject { ["roll_id"] = roll_id, ["action"] = action, ["player_id"] = p.account.id });
        if (roll["playerIdsThatCanRoll"].Any(id => !vote.ContainsKey((int)id))) return null;
        roll["ended"] = true;
        string best = vote.Values.Contains("NEED") ? "NEED" : vote.Values.Contains("GREED") ? "GREED" : null;
        JObject winner = null;
        if (best != null) {
            var rolled = vote.Where(v => v.Value == best).Select(v => (id: v.Key, roll: random.Next(1, 101))).OrderByDescending(r => r.roll).First();
            Account a = players.First(x => x.account.id == rolled.id).account;
            winner = new JObject { ["action"] = best, ["charname"] = a.core["charname"], ["roll"] = rolled.roll };
            GiveItem(a, (int)roll["item"]["id"], (int)roll["amount"]);
        }
        Push("rollEnd", new JObject { ["roll_id"] = roll_id, ["winner"] = winner });
        return null;
    }

    static void GiveItem(Account a, int item_id, int amount) {
        JArray items = (JArray)a.player["items"];
        JObject row = items.Cast<JObject>().FirstOrDefault(i => (int)i["item_id"] == item_id);
        if (row == null) {
            row = new JObject { ["id"] = GameServer.NextId(), ["player_id"] = a.id, ["item_id"] = item_id, ["qty"] = 0 };
            items.Add(row);
        }
        row["qty"] = (int)row["qty"] + amount;
        a.session?.Push("player.item", row);
        NpcRoutes.UpdateItemGoals(a);
    }

    // A player leaving a running battle takes their units off it and passes on their open rolls.
    public void Leave(Player p) {
        foreach (JObject roll in rolls.Cast<JObject>().Where(r => !(bool)r["ended"] && r["playerIdsThatCanRoll"].Any(id => (int)id == p.account.id)).ToList()) {
            Vote(p, (string)roll["id"], "PASS");
        }
        players.Remove(p);
        PushParty();
        if (ended) return;
        units.RemoveAll(u => u.owner == p.account);
        if (running) {
            bool theirTurn = current?.owner == p.account;
            if (!CheckEnd() && theirTurn) NextTurn();
        } else if (players.All(x => x.placed) && players.Count > 0) {
            running = true;
            if (!CheckEnd()) NextTurn();
        }
    }

    #endregion
}
