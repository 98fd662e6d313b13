/*
 * Plays whole battles through the running game's UI against the in-process server, and checks the
 * pure range, area and walk rules of BattleRange. Each job test first creates a fresh account
 * under GameServer.sync, starts the game through the shared fixture, logs in and waits for the
 * map. Most then open a battle with the /battle chat command, and one enters a party leader's
 * battle instead. The helpers click, press keys, confirm modals and wait on predicates, so a test
 * advances only when the UI shows the expected state. Server-side state such as the account's
 * battle and items is read only under the same lock. The rules tests call BattleRange directly
 * with hand-built cards and need no engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// A battle from the map and back: placement, turns (range, cast, discard, pass), the end screen
/// with experience and a loot roll, a defeat, leaving; and the rules the battle scene adds (a card's
/// range and area, the walk of a move card).
/// </summary>
[Collection("Engine")]
public class BattleTests
{
    /// <summary>
    /// Shared by the whole "Engine" collection; it starts the game and gives the server port that
    /// RemotePlayer connects to.
    /// </summary>
    readonly GameFixture game;
    /// <summary>
    /// Set by LogInNewPlayer, then read by Wolf and the server-side checks, so every test logs in
    /// before using either.
    /// </summary>
    Account account;

    public BattleTests(GameFixture game)
    {
        this.game = game;
    }

    #region helpers

    /// <summary>
    /// A fresh player (a GM) with the new player's kit and what change adds, logged in through the
    /// login form, on the map.
    /// </summary>
    void LogInNewPlayer(Action<JObject> change = null)
    {
        // Builds an 8-letter tag from the first 8 GUID characters, each char code mod 16 mapped
        // onto 'a'..'p': '0' (48) gives 'a' and 'a' (97) gives 'b'. It keeps emails and character
        // names unique across tests.
        string tag = new string(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('a' + c % 16)).ToArray());
        // The accounts list and id counter are shared with the server; holding the lock means the
        // account is fully built, including change, before the server can find it in accounts.
        lock (GameServer.sync) {
            account = new Account { id = GameServer.NextId(), email = tag + "@battle.example", password = "secret", gm = true };
            account.player = Account.NewPlayer(account.id, "Fighter " + tag, new JObject { ["body"] = 1, ["hair_style"] = 1, ["hair_color"] = 60, ["hair_shade"] = 1 });
            // Edits to the player JSON land before the account is registered, so the login already
            // loads the edited kit.
            change?.Invoke(account.player);
            GameServer.accounts.Add(account);
        }
        game.StartGame();
        GameFixture.SubmitLogin(account.email, "secret");
        WaitMap();
    }

    /// <summary>
    /// The map is up and takes input; a new player first picks the WASD mapping.
    /// </summary>
    static void WaitMap()
    {
        // The map counts as up only when no battle controller is left and either the Map or the
        // TutoWASD action map is enabled; this first wait allows 20 rather than the default.
        GameFixture.Wait(() => BattleController.Get() == null && Controls.Get() != null
            && (Controls.Get().actionsInput.Map.enabled || Controls.Get().actionsInput.TutoWASD.enabled), 20);
        if (Controls.Get().actionsInput.TutoWASD.enabled) {
            // Lets the tutorial panel finish appearing before its button is clicked.
            Settle();
            GameFixture.Click("Canvas/Tutorial/Map/WasdChoice/go1/BtnPick");
        }
        GameFixture.Wait(() => Controls.Get().actionsInput.Map.enabled);
    }

    /// <summary>
    /// The GM command /battle typed in the chat: a battle against a wolf, which opens in its
    /// placement phase.
    /// </summary>
    static void StartBattle()
    {
        TMPro.TMP_InputField input = GameFixture.Find<TMPro.TMP_InputField>("Canvas/Chat/inputMessage");
        // Clicking focuses the field, so that Enter submits the typed command.
        input.OnPointerClick(new PointerEventData(EventSystem.current));
        input.text = "/battle";
        GameFixture.Press(Key.Enter);
        GameFixture.Wait(() => BattleController.Get() != null && Panel("Placement").activeSelf, 20);
        Settle(0.3f);
    }

    /// <summary>
    /// Time and a few frames, so that what just appeared has started even when frames are slow.
    /// </summary>
    static void Settle(float seconds = 0.2f)
    {
        GameFixture.RunFor(seconds);
        // The counter makes the predicate true on its fourth check, forcing a few more engine
        // steps after the timed run; 10 bounds that run.
        int frames = 0;
        EngineRunner.RunUntil(() => frames++ >= 3, 10);
    }

    static GameObject Panel(string name) => GameFixture.Find<Transform>("Canvas/" + name).gameObject;

    internal static void ClickCell(int x, int y)
    {
        GridController grid = GridController.Get();
        // Sets the hovered cell directly instead of moving the mouse, so the click lands on the
        // intended cell whatever the camera shows.
        grid.hoveredMcell.Set(grid.GetMCell(x, y));
        Mouse.current.leftButton.Press();
        // Time between press and release lets the input system see both edges as separate events.
        GameFixture.RunFor(0.05f);
        Mouse.current.leftButton.Release();
        GameFixture.RunFor(0.05f);
    }

    static Modal WaitModal(string title)
    {
        // The null-conditional covers the moments when no modal is open yet.
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == title);
        Settle(0.05f);
        return ModalController.Get().GetModal();
    }

    static void Confirm(string title)
    {
        WaitModal(title).GetButtonOk().onClick.Invoke();
        GameFixture.RunFor(0.1f);
    }

    internal static void ClickChild(Component c, string child)
    {
        // Transform.Find searches only direct children by name; a missing child makes the
        // GetComponent call throw.
        c.transform.Find(child).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        GameFixture.RunFor(0.1f);
    }

    static UnitPlacementController Placement => GameFixture.Find<UnitPlacementController>("Canvas/Placement/UnitPlacement");

    static PlayerUnit Place(int index, int x, int y)
    {
        // The index selects among the player's units in list order, but the box and the battle
        // unit are both looked up by the unit's id.
        int id = MyPlayer.Get().units[index].core.id;
        ClickChild(Placement.GetBoxById(id), "btnFrame");
        ClickCell(x, y);
        // Waits for both sides of the placement: the unit exists in the battle and its box is
        // marked placed.
        GameFixture.Wait(() => BattleController.Get().GetUnitById(id) != null && Placement.GetBoxById(id).battlePlaced);
        return BattleController.Get().GetUnitById(id);
    }

    static void EndPlacement()
    {
        GameFixture.Click("Canvas/Placement/EndPlacement");
        Confirm("$end_placement");
    }

    static bool Ended => Panel("Result").activeSelf;

    static bool WaitMyTurn()
    {
        // Stops waiting as soon as the battle ends; otherwise it is my turn when the Turn panel is
        // up and the hand has been dealt.
        GameFixture.Wait(() => Ended || Panel("Turn").activeSelf && TurnActionsController.Get().handCards.Count > 0, 20);
        Settle(0.3f);
        // False once the battle is over, which ends the turn loops in the tests.
        return !Ended;
    }

    /// <summary>
    /// Null when no card with that id is in the hand, so callers can skip missing cards.
    /// </summary>
    static BattleCard InHand(int card_id) => TurnActionsController.Get().handCards.FirstOrDefault(c => c.card.core.id == card_id);

    PlayerUnit Wolf()
    {
        int id;
        lock (GameServer.sync) {
            // Takes the first server-side unit with no owner, which is the wolf in a solo /battle.
            id = BattleRoutes.Of(account).units.First(u => u.owner == null).id;
        }
        return BattleController.Get().GetUnitById(id);
    }

    /// <summary>
    /// Selects the card by its shortcut key, casts it on the cell and waits until the server's
    /// result has been played.
    /// </summary>
    static void Cast(BattleCard bCard, int x, int y, Func<bool> done)
    {
        // Enum arithmetic turns the shortcut into a number key: shortcut 2 gives Key.Digit2.
        GameFixture.Press(Key.Digit0 + bCard.shortcut);
        ClickCell(x, y);
        Confirm("$use_card");
        // Also stops on the end of the battle, since a killing cast ends it before done can
        // change.
        GameFixture.Wait(() => done() || Ended);
        GameFixture.RunFor(0.3f);
    }

    static void PassTurn()
    {
        GameFixture.Click("Canvas/Turn/PassTurn");
        Confirm("$pass_turn");
        // Passing also takes a facing, as the leader's battle.passTurn request shows; the BR arrow
        // supplies it.
        GameFixture.Find<ClickPointer>("Canvas/Arrows/BR/pointer").OnPointerClick(new PointerEventData(null));
        GameFixture.RunFor(0.1f);
    }

    static string Text(string path) => GameFixture.Find<TMPro.TextMeshProUGUI>(path).text;

    #endregion

    #region jobs

    [Fact]
    public void WinBattleSeeRewardsAndLeave()
    {
        LogInNewPlayer();
        StartBattle();
        PlayerUnit swordsman = Place(0, 2, 2);
        EndPlacement();

        // The wolf is quicker: it walks up to the swordsman and bites first.
        Assert.True(WaitMyTurn());
        PlayerUnit wolf = Wolf();
        // The wolf stands right of the swordsman at (2, 2), one cell away.
        Assert.Equal(new Vector3Int(3, 2, 0), wolf.gridPos.cell);
        Assert.True(swordsman.HP < swordsman.GetStat(Stat.MAX_HP));

        BattleCard slash = InHand(10);
        GameFixture.Press(Key.Digit0 + slash.shortcut);
        // Card 10 reaches the adjacent cell (3, 2) but not (4, 2) two cells away; cancelling must
        // clear the highlight again.
        Assert.True(GridController.Get().GetMCell(3, 2).IsRangeType(MCell.RangeType.CARD));
        Assert.False(GridController.Get().GetMCell(4, 2).IsRangeType(MCell.RangeType.CARD));
        ClickChild(slash.fCard, "btnCancel");
        Assert.False(GridController.Get().GetMCell(3, 2).IsRangeType(MCell.RangeType.CARD));

        // At most 12 turns; in each, cards 10, 13 and 20 are tried in that order, skipping any
        // that is missing, uncastable or arrives after the wolf has died.
        for (int turn = 0; turn < 12 && WaitMyTurn(); turn++) {
            foreach (int card_id in new[] { 10, 13, 20 }) {
                BattleCard bCard = InHand(card_id);
                if (bCard == null || !bCard.canCast || Ended) continue;
                int hp = wolf.HP;
                Cast(bCard, 3, 2, () => wolf.HP < hp);
                // Every cast on the wolf's cell must lower its HP, so a miss or no-op fails the
                // test.
                Assert.True(wolf.HP < hp);
            }
            // No pass once the battle is over, because the Turn panel is gone.
            if (!Ended) PassTurn();
        }

        GameFixture.Wait(() => Ended);
        Assert.Equal(Translator.Translate("$result_victory"), Text("Canvas/Result/Title"));
        // One experience entry, for the single placed unit.
        Assert.Single(GameFixture.Find<Transform>("Canvas/Result/Exp").GetComponentsInChildren<UnitExpResult>());
        RollEntry roll = GameFixture.Find<Transform>("Canvas/Result/Rolls").GetComponentInChildren<RollEntry>();
        // Picks the "Need" choice of the first loot roll and waits for that roll to finish.
        ClickChild(roll.transform.Find("Need"), "btnAction");
        GameFixture.Wait(() => roll.done);
        // Item 132 must now be in the player's items.
        Assert.Contains(MyPlayer.Get().items, i => i.core.item_id == 132);

        GameFixture.Click("Canvas/Result/Leave");
        WaitMap();
        Assert.True(MyPlayer.Get().GetLastBattleResult());
        // The swordsman, unit 0, ends with 30 experience.
        Assert.Equal(30, MyPlayer.Get().units[0].core.experience);
    }

    [Fact]
    public void LoseBattle()
    {
        // Unit 3 starts at 5% HP, so the wolf kills it without the test taking any action.
        LogInNewPlayer(p => p["units"][3]["core"]["pr_hp"] = 0.05f);
        StartBattle();
        Place(3, 2, 2);
        EndPlacement();

        GameFixture.Wait(() => Ended, 20);
        Assert.Equal(Translator.Translate("$result_defeat"), Text("Canvas/Result/Title"));
        // A defeat offers no loot rolls.
        Assert.Empty(GameFixture.Find<Transform>("Canvas/Result/Rolls").GetComponentsInChildren<RollEntry>());
        GameFixture.Click("Canvas/Result/Leave");
        WaitMap();
        Assert.False(MyPlayer.Get().GetLastBattleResult());
    }

    [Fact]
    public void PlacingOverTheLimitIsRefused()
    {
        // seven units take two pages of six boxes
        LogInNewPlayer(p => {
            // Three copies of units 0 to 2 with fresh ids; the later units[6] lookup needs the kit
            // to hold at least four units.
            JArray units = (JArray)p["units"];
            for (int i = 0; i < 3; i++) {
                JObject unit = (JObject)units[i].DeepClone();
                unit["core"]["id"] = GameServer.NextId();
                units.Add(unit);
            }
        });
        StartBattle();
        // The seventh box sits on the second page, hidden until Next is clicked.
        GameObject seventh = Placement.GetBoxById(MyPlayer.Get().units[6].core.id).gameObject;
        Assert.False(seventh.activeSelf);
        GameFixture.Click("Canvas/Placement/UnitPlacement/Next");
        Assert.True(seventh.activeSelf);
        GameFixture.Click("Canvas/Placement/UnitPlacement/Prev");

        Place(0, 1, 1);
        Place(1, 1, 2);
        Place(2, 1, 3);
        // Three placed units reach the limit of three shown as "3/3".
        Assert.Equal("3/3", Text("Canvas/Placement/Placed"));

        ClickChild(Placement.GetBoxById(MyPlayer.Get().units[3].core.id), "btnFrame");
        // Trying a fourth opens the placement modal with the limit key and its parameter instead
        // of placing.
        Assert.Equal("$placement_limit@3", WaitModal("$placement_place").GetDescription());
    }

    /// <summary>
    /// Edge panning (on by default) moves the battle camera toward the border the pointer is at.
    /// </summary>
    [Fact]
    public void EdgePanningFollowsThePointer()
    {
        LogInNewPlayer();
        StartBattle();
        Transform cam = CameraBattle.Get().transform;
        Vector3 start = cam.position;
        // The pointer rests 5 px inside the right edge, halfway up, so only horizontal panning
        // should happen.
        Mouse.current.MoveTo(new Vector2(Screen.width - 5, Screen.height / 2f));
        GameFixture.Wait(() => cam.position.x > start.x);
        Assert.Equal(start.y, cam.position.y);

        Vector3 right = cam.position;
        Mouse.current.MoveTo(new Vector2(Screen.width / 2f, Screen.height - 5));
        // Then near the top edge: the camera must move up and keep the x it had reached.
        GameFixture.Wait(() => cam.position.y > right.y);
        Assert.Equal(right.x, cam.position.x);
    }

    [Fact]
    public void DiscardACardThatCantBeCastAndLeave()
    {
        LogInNewPlayer();
        StartBattle();
        PlayerUnit swordsman = Place(0, 2, 2);
        EndPlacement();
        Assert.True(WaitMyTurn());

        // The first discard of the hand is free; the next costs half the card's CT (35 / 2).
        int ct = swordsman.battleData.ct;
        BattleCard walk = InHand(1);
        GameFixture.Press(Key.Digit0 + walk.shortcut);
        ClickChild(walk.fCard, "btnDiscard");
        Confirm("$discard_card");
        GameFixture.Wait(() => InHand(1) == null);
        Assert.Equal(ct, swordsman.battleData.ct);

        ((IPointerEnterHandler)InHand(21).fCard.pointer).OnPointerEnter(new PointerEventData(null));
        GameFixture.Press(Key.D);
        Confirm("$discard_card");
        // Half of 35 in integer division is 17, so the second discard costs exactly 17 CT.
        GameFixture.Wait(() => InHand(21) == null && swordsman.battleData.ct == ct - 17);

        // The unit panel's graveyard lists the two cards.
        GridController.Get().hoveredMcell.Set(GridController.Get().GetMCell(2, 2));
        GameFixture.Click("Canvas/UnitPanel/btnDiscardCards");
        Settle();
        Assert.True(Panel("CardListing").activeSelf);
        // Two cards: the walk card 1 and card 21.
        Assert.Equal(2, GameFixture.Find<Transform>("Canvas/CardListing/goContent").GetComponentsInChildren<FloatingCard>().Length);
        GameFixture.Find<ClickPointer>("Canvas/CardListing/pointerClose").OnPointerClick(new PointerEventData(null));
        Settle();

        // Cleave (55 CT) leaves 28: Shield Bash (50) can't be picked and tells why.
        PlayerUnit wolf = Wolf();
        int hp = wolf.HP;
        Cast(InHand(20), 3, 2, () => wolf.HP < hp);
        BattleCard bash = InHand(13);
        GameFixture.Press(Key.Digit0 + bash.shortcut);
        // The selection is refused because the CT left is below the card's cost, and the warning
        // then names CT.
        Assert.False(bash.selected);
        GameFixture.RunFor(0.1f);
        Assert.Equal(Translator.Translate("$cardwarning_CT"), bash.fCard.transform.Find("txtTitleWarning").GetComponent<TMPro.TextMeshProUGUI>().text);

        // Leaving a running battle, from the settings, loses it.
        GameFixture.Press(Key.Escape);
        // A second Escape is sent only when the first did not bring up Settings.
        if (!Panel("Settings").activeSelf) GameFixture.Press(Key.Escape);
        GameFixture.Click("Canvas/Settings/goContents/General/btnLeaveBattle");
        Confirm("$leave_battle");
        WaitMap();
        Assert.False(MyPlayer.Get().GetLastBattleResult());
        lock (GameServer.sync) {
            // After leaving, the server keeps no battle for the account.
            Assert.Null(BattleRoutes.Of(account));
        }
    }

    [Fact]
    public void UseAConsumableFromItsSlot()
    {
        LogInNewPlayer(p => {
            // Item 112 goes into unit 0's CONSUMABLE1 slot, linked both ways: the slot holds the
            // item id and the item holds the unit id. Half HP leaves room for the 25-point heal.
            JObject draughts = (JObject)p["items"].First(i => (int)i["item_id"] == 112);
            JObject core = (JObject)p["units"][0]["core"];
            core["pr_hp"] = 0.5f;
            core["gears"]["CONSUMABLE1"] = draughts["id"];
            draughts["equipped_unit_id"] = core["id"];
        });
        StartBattle();
        PlayerUnit swordsman = Place(0, 2, 2);
        EndPlacement();
        Assert.True(WaitMyTurn());
        Assert.Equal("x5", Text("Canvas/TurnActions/cIconConsumable1/txtAmount"));
        // The consumable is used from its slot icon, not from the hand, so card 40 is not dealt.
        Assert.Null(InHand(40));

        // Q picks it; it heals the swordsman by 25, takes one draught and cools down for 2 turns.
        int hp = swordsman.HP;
        GameFixture.Press(Key.Q);
        ClickCell(2, 2);
        Confirm("$use_card");
        GameFixture.Wait(() => swordsman.HP == hp + 25 && Text("Canvas/TurnActions/cIconConsumable1/txtCooldown") == "2t");
        Assert.Equal(4, MyPlayer.Get().GetItemByItemId(112).core.qty);
        lock (GameServer.sync) {
            // The server's own player JSON must show the same quantity, 5 minus 1.
            Assert.Equal(4, (int)account.player["items"].First(i => (int)i["item_id"] == 112)["qty"]);
        }

        // Cooling down, it can't be picked.
        GameFixture.Press(Key.Q);
        BattleCard draught = GameFixture.Find<CardIconBattle>("Canvas/TurnActions/cIconConsumable1").bCard;
        Assert.False(draught.selected);
        // The cast error code for a cooldown is "CD".
        Assert.Equal("CD", draught.castError);
    }

    [Fact]
    public void MetaCardPicksCardsToRedraw()
    {
        LogInNewPlayer();
        StartBattle();
        // Unit index 2 is the mage that holds Focus.
        PlayerUnit mage = Place(2, 2, 2);
        EndPlacement();
        Assert.True(WaitMyTurn());

        // Focus lists the rest of the hand; Arcane Bolt picked goes away and one card is drawn
        // for it (the deck is empty, so the discards come back: Focus first).
        int mp = mage.MP;
        GameFixture.Press(Key.Digit0 + InHand(25).shortcut);
        Assert.True(Panel("CardListing").activeSelf);
        FloatingCard[] listed = GameFixture.Find<Transform>("Canvas/CardListing/goContent").GetComponentsInChildren<FloatingCard>();
        // Four listed cards means a hand of five with Focus itself left out.
        Assert.Equal(4, listed.Length);
        ((IPointerClickHandler)listed.First(f => f.bCard.card.core.id == 12).pointer).OnPointerClick(new PointerEventData(null));
        GameFixture.Click("Canvas/CardListing/btnAction");
        // Five cards, less Focus and Arcane Bolt, plus one drawn gives four; the drawn card is
        // Focus itself, which the next assert checks.
        GameFixture.Wait(() => InHand(12) == null && TurnActionsController.Get().handCards.Count == 4);
        Assert.NotNull(InHand(25));
        Assert.Contains(mage.battleData.cards, c => c.core.card_id == 12);
        // Focus costs the mage 3 MP.
        Assert.Equal(mp - 3, mage.MP);
    }

    /// <summary>
    /// The game's user is in the party of another user (a plain WebSocket client), the leader, on
    /// map 7: the leader touches the wolves, the user joins from the invite; both place a unit and
    /// pass their turns until the wolves win.
    /// </summary>
    [Fact]
    public void PartyJoinsTheLeadersBattle()
    {
        LogInNewPlayer(p => {
            p["core"]["current_map"] = 7;
            p["core"]["current_cell"] = new JObject { ["x"] = 6, ["y"] = 6, ["z"] = 0 };
            p["units"][0]["core"]["pr_hp"] = 0.3f;
        });
        // The leader is a separate socket client, disposed when the test ends.
        using var leader = new RemotePlayer(game.port);
        // The leader's email inserts ".leader" before the user's @, so it is unique as well.
        JToken player = leader.Request("auth.register", new { email = account.email.Replace("@", ".leader@"), password = "secret", charname = "Leader of " + account.core["charname"], body = 1, hair_style = 1, hair_color = 60, hair_shade = 1 })["data"];
        leader.Request("world.movementEnded", new { cell = new { x = 11, y = 6, z = 0 }, facing = "BR" });
        leader.Request("world.checkPosition", new { type = "portal", id = "p4-7" });
        leader.Request("world.loadPlayers");
        // The leader moves through portal p4-7 onto map 7, loads the players there and walks to
        // (8, 4), where the party invite is sent.
        leader.Request("world.movementEnded", new { cell = new { x = 8, y = 4, z = 0 }, facing = "FR" });
        leader.Request("party.invite", new { player_id = account.id });
        Confirm("$party_invited");
        GameFixture.Wait(() => PartyService.inParty);

        // The leader touching monster m7-2 starts the battle, whose id is later compared with the
        // user's battle on the server.
        string battle_id = (string)leader.Request("world.checkPosition", new { type = "monster", id = "m7-2" })["id"];
        Confirm("$party_battle_invite");
        GameFixture.Wait(() => BattleController.Get() != null && Panel("Placement").activeSelf, 20);
        Settle(0.3f);
        int leaderUnit = (int)player["units"][2]["core"]["id"];
        leader.Request("battle.load");
        // The leader places its unit 2 at (1, 1) through the server route, before the user places
        // at (2, 2).
        Assert.True((bool)leader.Request("battle.placeUnit", new { unit_id = leaderUnit, cell = new { x = 1, y = 1 } })["status"]);
        leader.Request("battle.endPlacement");
        int myUnit = Place(0, 2, 2).core.id;
        // Two party entries show both members in the battle.
        Assert.Equal(2, GameFixture.Find<Transform>("Canvas/Party").GetComponentsInChildren<PartyEntry>().Length);
        lock (GameServer.sync) {
            Assert.Equal(battle_id, BattleRoutes.Of(account).id);
        }
        EndPlacement();

        int myTurns = 0;
        // Reads the leader's pushes until one carries "win"; each battle.turn push names the
        // acting unit, and whoever owns it passes.
        for (JToken push; (push = leader.WaitPush(m => (string)m["route"] == "battle.end" || (string)m["route"] == "battle.turn", 20))["win"] == null; ) {
            if ((int)push["unit_id"] == leaderUnit) leader.Request("battle.passTurn", new { facing = "BR" });
            // WaitMyTurn turns false if the battle has ended meanwhile, so no pass is attempted.
            if ((int)push["unit_id"] == myUnit && WaitMyTurn()) {
                PassTurn();
                myTurns++;
            }
        }
        GameFixture.Wait(() => Ended, 30);
        Assert.True(myTurns > 0);
        Assert.Equal(Translator.Translate("$result_defeat"), Text("Canvas/Result/Title"));

        // The wolves come back to the map (30 s after the touch).
        leader.Request("battle.leave");
        // The wolves' respawn push must arrive within 30.
        leader.WaitPush("world.monsterSpawn", 30);
    }

    #endregion

    #region rules

    static DefCard Card(RangeStyle style, int min, int max, string area = "cell")
    {
        // Only the range fields and the area are filled in; the BattleRange calls read nothing
        // else in these tests.
        return new DefCard { range_style = style, range_min = min, range_max = max, cells_affected = area };
    }

    /// <summary>
    /// Looks up with z 0, so the results must carry z 0 for the checks to match.
    /// </summary>
    static bool Has(List<Vector3Int> cells, int x, int y) => cells.Contains(new Vector3Int(x, y, 0));

    [Fact]
    public void RangeFollowsTheCardStyle()
    {
        Vector3Int from = new Vector3Int(5, 5, 2);

        List<Vector3Int> cell = BattleRange.GetRange(Card(RangeStyle.CELL, 2, 3), from);
        // The counts match Manhattan distance: 8 cells at distance 2 plus 12 at distance 3 make
        // 20; (6, 7) and (5, 2) are at 3, (6, 5) at 1 and (7, 7) at 4.
        Assert.Equal(20, cell.Count);
        Assert.True(Has(cell, 6, 7) && Has(cell, 5, 2));
        Assert.False(Has(cell, 6, 5) || Has(cell, 7, 7));

        List<Vector3Int> line = BattleRange.GetRange(Card(RangeStyle.LINE, 1, 2), from);
        // Four straight directions times 2 steps give 8 cells, with no diagonal.
        Assert.Equal(8, line.Count);
        Assert.False(Has(line, 6, 6));

        List<Vector3Int> square = BattleRange.GetRange(Card(RangeStyle.SQUARE, 1, 1), from);
        // The 3 by 3 square minus its centre gives 8 cells, diagonals included.
        Assert.Equal(8, square.Count);
        Assert.True(Has(square, 6, 6));

        // A range of 0 to 0 is the origin alone, with z dropped from 2 to 0.
        Assert.Equal(new List<Vector3Int> { new Vector3Int(5, 5, 0) }, BattleRange.GetRange(Card(RangeStyle.CELL, 0, 0), from));
    }

    [Fact]
    public void AreaFollowsCellsAffected()
    {
        Vector3Int from = new Vector3Int(2, 2, 0);
        Vector3Int target = new Vector3Int(3, 2, 1);

        // "cell" hits the target alone, with its z of 1 dropped to 0.
        Assert.Equal(new List<Vector3Int> { new Vector3Int(3, 2, 0) }, BattleRange.GetArea(Card(RangeStyle.CELL, 1, 1), from, target));
        // The star is a Manhattan diamond around the target: radius 1 gives 1 + 4 = 5 cells,
        // radius 2 adds 8 more for 13.
        Assert.Equal(5, BattleRange.GetArea(Card(RangeStyle.CELL, 1, 4, "star:1"), from, target).Count);
        Assert.Equal(13, BattleRange.GetArea(Card(RangeStyle.CELL, 1, 4, "star:2"), from, target).Count);

        List<Vector3Int> cleave = BattleRange.GetArea(Card(RangeStyle.CELL, 1, 1, "cleave"), from, target);
        // Cleave takes the target and its two neighbours across the attack direction: from (2, 2)
        // to (3, 2) is east, so (3, 1) and (3, 3).
        Assert.True(Has(cleave, 3, 2) && Has(cleave, 3, 3) && Has(cleave, 3, 1) && cleave.Count == 3);

        List<Vector3Int> line = BattleRange.GetArea(Card(RangeStyle.LINE, 1, 3, "line"), from, target);
        // The line runs from the target away from the caster: (3, 2), (4, 2) and (5, 2).
        Assert.True(Has(line, 3, 2) && Has(line, 4, 2) && Has(line, 5, 2) && line.Count == 3);
        // Off the axes a line or a cleave hits the target alone.
        Assert.Single(BattleRange.GetArea(Card(RangeStyle.CELL, 1, 3, "line"), from, new Vector3Int(3, 3, 0)));
    }

    [Fact]
    public void MoveReachWalksAroundWhatBlocks()
    {
        // A wall at x = 1 but for y = 3: the walk to (2, 0) goes round it.
        Func<Vector3Int, Vector3Int, bool> canStep = (a, b) => b.x >= 0 && b.y >= 0 && b.x < 4 && b.y < 4 && (b.x != 1 || b.y == 3);
        Dictionary<Vector3Int, Vector3Int> reach = BattleRange.GetReach(new Vector3Int(0, 0, 0), 8, canStep);
        List<Vector3Int> path = BattleRange.GetPath(reach, new Vector3Int(2, 0, 0));
        // The walk is (0, 1), (0, 2), (0, 3), (1, 3), (2, 3), (2, 2), (2, 1), (2, 0): 8 steps, the
        // start left out.
        Assert.Equal(8, path.Count);
        Assert.Equal(new Vector3Int(0, 1, 0), path[0]);
        Assert.Equal(new Vector3Int(1, 3, 0), path[3]);
        Assert.Equal(new Vector3Int(2, 0, 0), path.Last());
        // The blocked cell (1, 0) is never reached, even though it is adjacent to the start.
        Assert.False(reach.ContainsKey(new Vector3Int(1, 0, 0)));
        // (2, 3) takes 5 steps from the start, so a budget of 3 cannot reach it.
        Assert.False(BattleRange.GetReach(new Vector3Int(0, 0, 0), 3, canStep).ContainsKey(new Vector3Int(2, 3, 0)));
    }

    #endregion
}
