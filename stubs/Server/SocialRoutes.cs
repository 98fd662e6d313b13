// Game-server stand-in: routes party.*, trade.*, duel.* and pvp.* (invites between two players, the party and its battles, the trade, the PVP queue).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public static class SocialRoutes {
    class Party {
        public int leader_id;
        public List<Account> members = new List<Account>();
    }

    class Trade {
        public string id;
        public List<Side> sides = new List<Side>();
    }

    // One player's side of a trade: offer holds {rtype, player_item_id, item_id, amount} entries.
    class Side {
        public Account account;
        public List<JObject> offer = new List<JObject>();
        public int gold;
        public bool ready;
        public bool agreed;
    }

    static List<Party> parties = new List<Party>();
    static List<Trade> trades = new List<Trade>();
    static List<Account> queue = new List<Account>();
    // (topic, inviter id, invited id) of the invites not answered yet
    static HashSet<(string, int, int)> invites = new HashSet<(string, int, int)>();

    #region invites

    // The invited player, online and on the inviter's map; null when not there.
    static Account Target(Session session, JObject data) {
        int id = (int)data["player_id"];
        return GameServer.Online().FirstOrDefault(a => a.id == id && a.MapId == session.account.MapId);
    }

    static void Invite(string topic, Account from, Account to) {
        invites.Add((topic, from.id, to.id));
        to.session.Push(topic + ".invite", new JObject { ["player_id"] = from.id, ["name"] = from.core["charname"] });
    }

    // Takes the invite the answer {player_id, accept} is for: the inviter when it was pending and is
    // still online. A refusal tells the inviter.
    static Account Answer(string topic, Session session, JObject data) {
        int from = (int)data["player_id"];
        Account inviter = invites.Remove((topic, from, session.account.id)) ? GameServer.Online().FirstOrDefault(a => a.id == from) : null;
        if (inviter != null && !(bool)data["accept"]) {
            inviter.session.Push(topic + ".declined", new JObject { ["name"] = session.account.core["charname"] });
        }
        return inviter;
    }

    #endregion

    #region party

    // The members of the player's party (the player too), or null.
    public static List<Account> PartyOf(Account a) {
        return parties.FirstOrDefault(p => p.members.Contains(a))?.members;
    }

    // What the client keeps as WsMapPartyData.
    static JObject PartyData(Party party) {
        return new JObject {
            ["leader_id"] = party.leader_id,
            ["players"] = new JArray(party.members.Select(a => new JObject {
                ["core"] = a.core.DeepClone(),
                ["status"] = "",
                ["flags"] = new JObject { ["combat"] = BattleRoutes.Of(a) != null, ["offline"] = a.session == null },
            })),
        };
    }

    static void PushParty(Party party) {
        foreach (Account a in party.members.Where(a => a.session != null)) {
            a.session.Push("party.data", PartyData(party));
        }
    }

    // The one who leaves gets a null party; a party of one is disbanded, a leaderless one gets the next member.
    static void RemoveMember(Party party, Account a) {
        party.members.Remove(a);
        a.session?.Push("party.data", JValue.CreateNull());
        if (party.members.Count < 2) {
            parties.Remove(party);
            party.members.ForEach(m => m.session?.Push("party.data", JValue.CreateNull()));
            return;
        }
        if (party.leader_id == a.id) {
            party.leader_id = party.members[0].id;
        }
        PushParty(party);
    }

    [Route("party.invite")]
    static JObject PartyInvite(Session session, JObject data) {
        if ((int)data["player_id"] == session.account.id) return GameServer.Fail("$cant_invite_self");
        Account other = Target(session, data);
        if (other == null) return GameServer.Fail("$target_toofar");
        if (PartyOf(other) != null) return GameServer.Fail("$target_inparty");
        Invite("party", session.account, other);
        return GameServer.Ok();
    }

    // Accepting joins the inviter's party, made for the two of them when the inviter has none.
    [Route("party.inviteResponse")]
    static JObject PartyInviteResponse(Session session, JObject data) {
        Account inviter = Answer("party", session, data);
        if (!(bool)data["accept"]) return GameServer.Ok();
        if (inviter == null) return GameServer.Fail("$target_toofar");
        if (PartyOf(session.account) != null) return GameServer.Fail("$target_inparty");
        Party party = parties.FirstOrDefault(p => p.members.Contains(inviter));
        if (party == null) {
            party = new Party { leader_id = inviter.id, members = { inviter } };
            parties.Add(party);
        }
        party.members.Add(session.account);
        PushParty(party);
        return GameServer.Ok();
    }

    [Route("party.leave")]
    static JObject PartyLeave(Session session, JObject data) {
        Party party = parties.FirstOrDefault(p => p.members.Contains(session.account));
        if (party != null) {
            RemoveMember(party, session.account);
        }
        return GameServer.Ok();
    }

    // The other members on the player's map who are not in a battle are asked to join the player's.
    public static void AskToJoin(Account a, string battle_id) {
        foreach (Account m in (PartyOf(a) ?? new List<Account>()).Where(m => m != a && m.session != null && m.MapId == a.MapId && BattleRoutes.Of(m) == null)) {
            m.session.Push("party.battle", new JObject { ["battle_id"] = battle_id, ["name"] = a.core["charname"] });
        }
    }

    // {battle_id}: a member joins a battle of the party, on its team, while the battle is still in placement.
    [Route("party.joinBattle")]
    static JObject PartyJoinBattle(Session session, JObject data) {
        Battle battle = BattleRoutes.battles.FirstOrDefault(b => b.id == (string)data["battle_id"]);
        List<Account> party = PartyOf(session.account);
        Battle.Player member = battle?.players.FirstOrDefault(p => party != null && party.Contains(p.account));
        if (member == null) return GameServer.Fail("$battle_not_found");
        if (battle.running || battle.ended) return GameServer.Fail("$battle_already_started");
        BattleRoutes.Join(battle, session.account, member.team);
        return GameServer.Ok();
    }

    // Only the leader removes a member.
    [Route("party.kick")]
    static JObject PartyKick(Session session, JObject data) {
        Party party = parties.FirstOrDefault(p => p.members.Contains(session.account));
        Account member = party?.members.FirstOrDefault(a => a.id == (int)data["player_id"]);
        if (member == null || party.leader_id != session.account.id) return GameServer.Fail("$party_kick_failed");
        RemoveMember(party, member);
        return GameServer.Ok();
    }

    #endregion

    #region trade

    static Side Other(Trade trade, Side side) {
        return trade.sides.First(s => s != side);
    }

    static void Push(Side side, string route, JObject data) {
        side.account.session?.Push(route, data);
    }

    static JObject Entry(string rtype, int player_item_id, int item_id, int amount) {
        return new JObject { ["rtype"] = rtype, ["player_item_id"] = player_item_id, ["item_id"] = item_id, ["amount"] = amount };
    }

    // Both sides' offers as the client's TradeState list; the gold is an entry with item_id 0.
    static JArray States(Trade trade) {
        return new JArray(trade.sides.Select(s => new JObject {
            ["player_id"] = s.account.id,
            ["items"] = new JArray(s.offer.Select(e => e.DeepClone()).Append(Entry("GOLD", 0, 0, s.gold))),
        }));
    }

    static (Trade, Side) Find(Session session, JObject data) {
        Trade trade = trades.FirstOrDefault(t => t.id == (string)data["trade_id"]);
        return (trade, trade?.sides.FirstOrDefault(s => s.account == session.account));
    }

    static JArray Items(Account a) {
        return (JArray)a.player["items"];
    }

    static JToken ItemRow(int item_id) {
        return GameServer.Table("item").FirstOrDefault(r => (int)r["id"] == item_id);
    }

    // Not equipped, bound or a quest item.
    static bool Tradeable(JObject item) {
        JToken row = ItemRow((int)item["item_id"]);
        return ((int?)item["equipped_unit_id"] ?? 0) == 0 && !((bool?)item["bound"] ?? false)
            && (string)row["bound_type"] != "BOP" && (string)row["category"] != "QUEST";
    }

    // Adds to the first stack of the item when it stacks, as the client does; otherwise one new entry
    // per piece. Returns what was added, as PlayerThingAmount entries.
    static List<JObject> Give(Account a, int item_id, int amount) {
        JToken row = ItemRow(item_id);
        bool stackable = (string)row["type"] == "GCONSUMABLE" || (string)row["category"] != "GEAR";
        JObject stack = stackable ? Items(a).Cast<JObject>().FirstOrDefault(i => (int)i["item_id"] == item_id) : null;
        if (stack != null) {
            stack["qty"] = (int)stack["qty"] + amount;
            return new List<JObject> { Entry("ITEM", (int)stack["id"], item_id, amount) };
        }
        var added = new List<JObject>();
        foreach (int qty in stackable ? new[] { amount } : Enumerable.Repeat(1, amount)) {
            int id = GameServer.NextId();
            Items(a).Add(new JObject { ["id"] = id, ["player_id"] = a.id, ["item_id"] = item_id, ["qty"] = qty });
            added.Add(Entry("ITEM", id, item_id, qty));
        }
        return added;
    }

    // A change to one side's offer, refused once that side is ready (the reply then carries both
    // offers to roll back to). The other side sees it; if anyone was ready, both must be again.
    static JObject Change(Session session, JObject data, Func<Trade, Side, string> change) {
        (Trade trade, Side side) = Find(session, data);
        if (side == null) return GameServer.Fail("$trade_notfound", new { trade = new JArray() });
        string error = side.ready ? "$trade_alreadyready" : change(trade, side);
        if (error != null) return GameServer.Fail(error, new { trade = States(trade) });
        if (trade.sides.Any(s => s.ready)) {
            foreach (Side s in trade.sides) {
                s.ready = false;
                s.agreed = false;
                Push(s, "trade.changed", new JObject());
            }
        }
        return GameServer.Ok();
    }

    [Route("trade.invite")]
    static JObject TradeInvite(Session session, JObject data) {
        if ((int)data["player_id"] == session.account.id) return GameServer.Fail("$cant_trade_self");
        Account other = Target(session, data);
        if (other == null) return GameServer.Fail("$target_toofar");
        Invite("trade", session.account, other);
        return GameServer.Ok();
    }

    // Accepting opens the trade for both; a trade either of them still had is cancelled.
    [Route("trade.inviteResponse")]
    static JObject TradeInviteResponse(Session session, JObject data) {
        Account inviter = Answer("trade", session, data);
        if (!(bool)data["accept"]) return GameServer.Ok();
        if (inviter == null) return GameServer.Fail("$target_toofar");
        foreach (Trade old in trades.Where(t => t.sides.Any(s => s.account == inviter || s.account == session.account)).ToList()) {
            trades.Remove(old);
            old.sides.ForEach(s => Push(s, "trade.cancel", new JObject()));
        }
        var trade = new Trade { id = "t" + GameServer.NextId() };
        trade.sides.Add(new Side { account = inviter });
        trade.sides.Add(new Side { account = session.account });
        trades.Add(trade);
        var start = new JObject { ["id"] = trade.id, ["players"] = new JArray(inviter.core.DeepClone(), session.account.core.DeepClone()) };
        trade.sides.ForEach(s => Push(s, "trade.start", start));
        return GameServer.Ok();
    }

    // {trade_id, player_item_id, item_id, amount}: amount is the row's new total; the other side gets the change.
    [Route("trade.updateItem")]
    static JObject TradeUpdateItem(Session session, JObject data) {
        return Change(session, data, (trade, side) => {
            int player_item_id = (int)data["player_item_id"];
            int amount = (int)data["amount"];
            JObject item = Items(side.account).Cast<JObject>().FirstOrDefault(i => (int)i["id"] == player_item_id);
            if (item == null) return "$item_not_found";
            if (!Tradeable(item)) return "$item_cantsell";
            if (amount < 0 || amount > (int)item["qty"]) return "$item_notenough";
            JObject entry = side.offer.FirstOrDefault(e => (int)e["player_item_id"] == player_item_id);
            int old = (int?)entry?["amount"] ?? 0;
            side.offer.Remove(entry);
            if (amount > 0) {
                side.offer.Add(Entry("ITEM", player_item_id, (int)item["item_id"], amount));
            }
            Push(Other(trade, side), "trade.item", new JObject {
                ["player_item_id"] = player_item_id, ["player_id"] = side.account.id, ["item_id"] = item["item_id"], ["amount"] = amount - old,
            });
            return null;
        });
    }

    [Route("trade.updateGold")]
    static JObject TradeUpdateGold(Session session, JObject data) {
        return Change(session, data, (trade, side) => {
            int gold = (int)data["gold"];
            if (gold < 0 || gold > (int)side.account.core["currency_gold"]) return "$gold_notenough";
            side.gold = gold;
            Push(Other(trade, side), "trade.gold", new JObject { ["player_id"] = side.account.id, ["amount"] = gold });
            return null;
        });
    }

    [Route("trade.ready")]
    static JObject TradeReady(Session session, JObject data) {
        (Trade trade, Side side) = Find(session, data);
        if (side == null) return GameServer.Fail("$trade_notfound");
        side.ready = true;
        Push(Other(trade, side), "trade.ready", new JObject { ["player_id"] = side.account.id });
        return GameServer.Ok();
    }

    // Agreeing needs both sides ready; when both agreed, the offers change hands.
    [Route("trade.agree")]
    static JObject TradeAgree(Session session, JObject data) {
        (Trade trade, Side side) = Find(session, data);
        if (side == null) return GameServer.Fail("$trade_notfound");
        if (!trade.sides.All(s => s.ready)) return GameServer.Fail("$trade_agree_failed");
        side.agreed = true;
        Push(Other(trade, side), "trade.agreed", new JObject { ["player_id"] = side.account.id });
        if (trade.sides.All(s => s.agreed)) {
            Exchange(trade);
        }
        return GameServer.Ok();
    }

    // Every side gives first, then receives, so each removal is the stack's new quantity before the
    // additions (the client applies them in that order).
    static void Exchange(Trade trade) {
        trades.Remove(trade);
        var removed = trade.sides.ToDictionary(s => s, s => new JArray());
        var added = trade.sides.ToDictionary(s => s, s => new JArray());
        foreach (Side s in trade.sides) {
            foreach (JObject e in s.offer) {
                JObject item = Items(s.account).Cast<JObject>().First(i => (int)i["id"] == (int)e["player_item_id"]);
                int left = (int)item["qty"] - (int)e["amount"];
                item["qty"] = left;
                if (left <= 0) item.Remove();
                removed[s].Add(Entry("ITEM", (int)e["player_item_id"], (int)e["item_id"], left));
            }
            if (s.gold > 0) {
                s.account.core["currency_gold"] = (int)s.account.core["currency_gold"] - s.gold;
                removed[s].Add(Entry("GOLD", 0, 0, -s.gold));
            }
        }
        foreach (Side s in trade.sides) {
            Side o = Other(trade, s);
            o.offer.ForEach(e => Give(s.account, (int)e["item_id"], (int)e["amount"]).ForEach(added[s].Add));
            if (o.gold > 0) {
                s.account.core["currency_gold"] = (int)s.account.core["currency_gold"] + o.gold;
                added[s].Add(Entry("GOLD", 0, 0, o.gold));
            }
        }
        trade.sides.ForEach(s => Push(s, "trade.finish", new JObject { ["removedItems"] = removed[s], ["addedItems"] = added[s] }));
        trade.sides.ForEach(s => NpcRoutes.UpdateItemGoals(s.account));
    }

    [Route("trade.cancel")]
    static JObject TradeCancel(Session session, JObject data) {
        (Trade trade, Side side) = Find(session, data);
        if (side == null) return GameServer.Fail("$trade_notfound");
        trades.Remove(trade);
        Push(Other(trade, side), "trade.cancel", new JObject());
        return GameServer.Ok();
    }

    #endregion

    #region duel

    [Route("duel.invite")]
    static JObject DuelInvite(Session session, JObject data) {
        if ((int)data["player_id"] == session.account.id) return GameServer.Fail("$cant_invite_self");
        Account other = Target(session, data);
        if (other == null) return GameServer.Fail("$target_toofar");
        Invite("duel", session.account, other);
        return GameServer.Ok();
    }

    // Accepting starts the battle: the answer carries its id, the inviter gets a battle.start push.
    [Route("duel.inviteResponse")]
    static JObject DuelInviteResponse(Session session, JObject data) {
        Account inviter = Answer("duel", session, data);
        if (!(bool)data["accept"]) return GameServer.Ok();
        if (inviter == null) return GameServer.Fail("$target_toofar");
        string battle_id = BattleRoutes.StartBattle("duel", new List<Account> { inviter }, new List<Account> { session.account }, null);
        inviter.session.Push("battle.start", new JObject { ["battle_id"] = battle_id });
        return GameServer.Ok(new { battle_id });
    }

    #endregion

    #region pvp

    static int Level(Account a) {
        return (int)a.core["pvp_level"];
    }

    static int Queued(int level) {
        return queue.Count(a => Level(a) == level);
    }

    // The queue count to the players of that rank online (their arena panels).
    static void PushQueue(int level) {
        foreach (Account a in GameServer.Online().Where(a => Level(a) == level).ToList()) {
            a.session.Push("pvp.queue", new JObject { ["qnow"] = Queued(level) });
        }
    }

    // The first two queued of a rank fight each other.
    static void Match(int level) {
        queue.RemoveAll(a => a.session == null);
        List<Account> pair = queue.Where(a => Level(a) == level).Take(2).ToList();
        if (pair.Count < 2) return;
        queue.RemoveAll(pair.Contains);
        string battle_id = BattleRoutes.StartBattle("pvp", new List<Account> { pair[0] }, new List<Account> { pair[1] }, null);
        pair.ForEach(a => a.session.Push("pvp.match", new JObject { ["battle_id"] = battle_id }));
        PushQueue(level);
    }

    // The online players of the same rank, and how many of them are queued.
    [Route("pvp.getPlayers")]
    static JObject PvpGetPlayers(Session session, JObject data) {
        int level = Level(session.account);
        return GameServer.Ok(new {
            players = new JArray(GameServer.Online().Where(a => Level(a) == level).Select(a => a.core.DeepClone())),
            qnow = Queued(level),
        });
    }

    // Matching runs a moment later, as a matchmaker would, so the reply comes before the match.
    [Route("pvp.joinQueue")]
    static JObject PvpJoinQueue(Session session, JObject data) {
        Account me = session.account;
        if (!queue.Contains(me)) {
            queue.Add(me);
        }
        PushQueue(Level(me));
        Task.Delay(300).ContinueWith(t => { lock (GameServer.sync) { Match(Level(me)); } });
        return GameServer.Ok(new { queued = true, qnow = Queued(Level(me)) });
    }

    [Route("pvp.leaveQueue")]
    static JObject PvpLeaveQueue(Session session, JObject data) {
        Account me = session.account;
        queue.Remove(me);
        PushQueue(Level(me));
        return GameServer.Ok(new { queued = false, qnow = Queued(Level(me)) });
    }

    #endregion
}
