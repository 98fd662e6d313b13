// Game-server stand-in: routes battle.* (load, placement, cards, turns, rolls, leave) and the start of a battle; battle.addCommentLog is SettingsRoutes'.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static class BattleRoutes {
    public static List<Battle> battles = new List<Battle>();

    /// <summary>
    /// Starts a battle and returns its id: kind is "monster", "npc", "duel", "pvp" or "gm"; the
    /// players of teamOne (and teamTwo, for a duel or a PVP match) place their units; monsters
    /// ({job_id, level}) stand on team two's side. A player already in a battle leaves it first.
    /// The players go to it with the id (GoBattle, or the battle.start push); the party members of
    /// one who touched monsters on the map are asked to join (party.battle).
    /// </summary>
    public static string StartBattle(string kind, List<Account> teamOne, List<Account> teamTwo, JArray monsters) {
        var battle = new Battle { id = "b" + GameServer.NextId(), kind = kind };
        foreach (var (team, list) in new[] { (1, teamOne), (2, teamTwo) }) {
            foreach (Account a in list ?? new List<Account>()) {
                Join(battle, a, team);
            }
        }
        JArray spawns = (JArray)Battle.Data["spawns"];
        int i = 0;
        foreach (JToken m in monsters ?? new JArray()) {
            JToken cell = spawns[i++ % spawns.Count];
            battle.AddMonster((int)m["job_id"], (int?)m["level"] ?? 1, ((int)cell["x"], (int)cell["y"]));
        }
        battles.Add(battle);
        if (kind == "monster") {
            SocialRoutes.AskToJoin(teamOne[0], battle.id);
        }
        return battle.id;
    }

    /// <summary>
    /// Puts the player in the battle on that team, out of the one it was in.
    /// </summary>
    public static void Join(Battle battle, Account a, int team) {
        Battle old = Of(a);
        if (old != null) {
            old.Leave(old.PlayerOf(a));
            if (old.players.Count == 0) battles.Remove(old);
        }
        battle.players.Add(new Battle.Player { account = a, team = team });
    }

    /// <summary>
    /// The battle the player is in, if any.
    /// </summary>
    public static Battle Of(Account a) {
        return battles.FirstOrDefault(b => b.PlayerOf(a) != null);
    }

    static (int x, int y) Cell(JToken c) => ((int)c["x"], (int)c["y"]);

    // Runs a step of the player's battle: it fails when there is none, or when the step answers an
    // error key.
    static JObject Step(Session session, System.Func<Battle, Battle.Player, string> step) {
        Battle battle = Of(session.account);
        if (battle == null) return GameServer.Fail("$battle_not_in");
        string error = step(battle, battle.PlayerOf(session.account));
        return error == null ? GameServer.Ok() : GameServer.Fail(error);
    }

    // The turn's unit, when it is one of the player's.
    static Battle.Unit MyUnit(Battle battle, Battle.Player p) {
        return battle.running && battle.current?.owner == p.account ? battle.current : null;
    }

    [Route("battle.load")]
    static JObject Load(Session session, JObject data) {
        Battle battle = Of(session.account);
        if (battle == null) return GameServer.Fail("$battle_not_found");
        Battle.Player p = battle.PlayerOf(session.account);
        p.loaded = true;
        battle.PushParty();
        return battle.Load(p);
    }

    [Route("battle.placeUnit")]
    static JObject PlaceUnit(Session session, JObject data) {
        return Step(session, (b, p) => b.Place(p, (int)data["unit_id"], Cell(data["cell"])));
    }

    [Route("battle.unplaceUnit")]
    static JObject UnplaceUnit(Session session, JObject data) {
        return Step(session, (b, p) => b.Unplace(p, (int)data["unit_id"]));
    }

    [Route("battle.endPlacement")]
    static JObject EndPlacement(Session session, JObject data) {
        return Step(session, (b, p) => {
            b.EndPlacement(p);
            return null;
        });
    }

    [Route("battle.useCard")]
    static JObject UseCard(Session session, JObject data) {
        return Step(session, (b, p) => {
            Battle.Unit unit = MyUnit(b, p);
            return unit == null ? "$not_your_turn" : b.Cast(unit, (int)data["card_id"], Cell(data["cell"]), data["picks"]?.ToObject<List<int>>());
        });
    }

    [Route("battle.discard")]
    static JObject Discard(Session session, JObject data) {
        return Step(session, (b, p) => {
            Battle.Unit unit = MyUnit(b, p);
            return unit == null ? "$not_your_turn" : b.Discard(unit, (int)data["card_id"]);
        });
    }

    [Route("battle.passTurn")]
    static JObject PassTurn(Session session, JObject data) {
        return Step(session, (b, p) => {
            Battle.Unit unit = MyUnit(b, p);
            if (unit == null) return "$not_your_turn";
            b.EndTurn(unit, (string)data["facing"] ?? unit.battleData["facing"].ToString());
            return null;
        });
    }

    [Route("battle.rollAction")]
    static JObject RollAction(Session session, JObject data) {
        return Step(session, (b, p) => b.Vote(p, (string)data["roll_id"], (string)data["action"]));
    }

    [Route("battle.leave")]
    static JObject Leave(Session session, JObject data) {
        return Step(session, (b, p) => {
            b.Leave(p);
            if (b.players.Count == 0) battles.Remove(b);
            return null;
        });
    }
}
