/*
 * Checks map play against the server: walking by key and by click, path finding, other players,
 * portals, dungeons, fast travel, gathering, the world map and a battle. Each test builds a new
 * account with NewAccount under the server's lock, placed on a map and cell and optionally
 * changed. game.Enter then logs it in and waits for the map. Input is simulated: keys through
 * GameFixture.Press, clicks through ClickCell, which sets the grid's hovered cell and presses the
 * mouse's left button. Results are read from the client's objects and from ServerCore, a locked
 * deep copy of the account's saved core.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// The map scenes against the server stand-in: each test logs in a player of its own, placed where
/// the job starts (map cells: Resources/Maps, world: ServerData/world.json).
/// </summary>
[Collection("Engine")]
public class MapTests
{
    readonly GameFixture game;

    public MapTests(GameFixture game)
    {
        this.game = game;
    }

    #region helpers

    static Vector3Int Cell(int x, int y, int z = 0)
    {
        // z is the floor: 0 is the ground, and 1 is one floor up, as used for the plateau below.
        return new Vector3Int(x, y, z);
    }

    static JObject Json(Vector3Int c)
    {
        // The server's cell shape: an object with x, y and z.
        return new JObject { ["x"] = c.x, ["y"] = c.y, ["z"] = c.z };
    }

    /// <summary>
    /// A new account whose player stands on that map and cell (after a login it faces FL, -x); change
    /// adjusts the rest of its state.
    /// </summary>
    static Account NewAccount(int map_id, Vector3Int cell, Action<JObject> change = null)
    {
        lock (GameServer.sync) {
            // One id names both the account and its e-mail, so every account made here is unique
            // on the shared server.
            int id = GameServer.NextId();
            var a = new Account { id = id, email = $"walker{id}@demo.example", password = "secret" };
            a.player = Account.NewPlayer(id, "Walker " + id, new JObject { ["body"] = 1, ["hair_style"] = 1, ["hair_color"] = 60, ["hair_shade"] = 1 });
            a.core["current_map"] = map_id;
            a.core["current_cell"] = Json(cell);
            a.player["stats"]["speed"] = 250;
            // The change runs under the same lock and before the account is added, so the server
            // never sees it half set.
            change?.Invoke(a.player);
            GameServer.accounts.Add(a);
            return a;
        }
    }

    static MyPlayer Me => MyPlayer.Get();


    /// <summary>
    /// The pointer over that cell, then a left click.
    /// </summary>
    static void ClickCell(Vector3Int cell)
    {
        // Sets the grid's hovered cell directly instead of moving the pointer, so the click lands
        // on that cell whatever the camera shows.
        GridController.Get().hoveredMcell.Set(GridController.Get().GetMCell(cell));
        Mouse.current.leftButton.Press();
        GameFixture.RunFor(0.05f);
        Mouse.current.leftButton.Release();
    }

    static void WaitAt(Vector3Int cell)
    {
        // The cell alone is not enough: a path walk passes through cells, so the wait also
        // requires that no movement is under way.
        GameFixture.Wait(() => Me.sprCtrl.cell == cell && !Me.sprCtrl.isMoving && !Me.sprCtrl.isPathMoving);
    }

    static JObject ServerCore(Account a)
    {
        lock (GameServer.sync) {
            // The copy is taken under the lock, so later server writes do not change what the test
            // reads.
            return (JObject)a.core.DeepClone();
        }
    }

    /// <summary>
    /// A second player's own connection, speaking {id, route, data}.
    /// </summary>
    class OtherPlayer : RemotePlayer
    {
        public OtherPlayer(int port, Account a) : base(port)
        {
            // Connects with the client's own version, then logs in. The replies are not checked
            // here.
            Request("client.connect", new JObject { ["version"] = Application.version });
            Request("auth.login", new JObject { ["usermail"] = a.email, ["password"] = a.password });
        }
    }

    #endregion

    [Fact]
    public void EnterTheMap()
    {
        Account a = NewAccount(7, Cell(1, 6));
        game.Enter(a);

        GridController grid = GridController.Get();
        Assert.True(grid.loaded);
        Assert.Equal(144, grid.mcells.Count);
        // A login places the player on the saved cell.
        Assert.Equal(Cell(1, 6), Me.sprCtrl.cell);
        Assert.Equal("(1, 6, 0)", GameFixture.Find<TextMeshProUGUI>("Canvas/PlayerCoords/Text").text);
        MapController map = MapController.Get();
        // Sorted by x so the comparison does not depend on spawn order.
        Assert.Equal(new[] { Cell(3, 8), Cell(8, 3) }, map.monsters.Select(m => m.sprCtrl.cell).OrderBy(c => c.x));
        Assert.Equal(new[] { 1, 2 }, map.resources.Select(r => r.core.id).OrderBy(id => id));
        Assert.Equal(3, map.portals.Count);
        Assert.True(CanvasController.ZoneTitle().gameObject.activeSelf);
        // The zone title shows the name of map 7 from the loaded tables.
        GameFixture.Wait(() => GameFixture.Find<TextMeshProUGUI>("Canvas/ZoneTitle/txtTitle").text == Client.DB.map.Find(m => m.id == 7).name);
        Assert.True(CanvasController.Chat().gameObject.activeSelf);
    }

    [Fact]
    public void WalkWithTheKeysUntilATree()
    {
        Account a = NewAccount(4, Cell(6, 6));
        game.Enter(a);

        GameFixture.Press(Key.D);
        WaitAt(Cell(7, 6));
        // The server records the new cell after a single step.
        GameFixture.Wait(() => ServerCore(a)["current_cell"].ToObject<Vector3Int>() == Cell(7, 6));

        // Held W goes up y until the tree at (6,8).
        GameFixture.Press(Key.A);
        WaitAt(Cell(6, 6));
        GameFixture.Press(Key.W, 1.5f);
        // Held for 1.5 s but stopped one cell short of the tree. The extra run below confirms it
        // stays there.
        WaitAt(Cell(6, 7));
        GameFixture.RunFor(0.6f);
        Assert.Equal(Cell(6, 7), Me.sprCtrl.cell);
    }

    [Fact]
    public void ClickWalksAroundATreeAndNotIntoIt()
    {
        Account a = NewAccount(4, Cell(6, 6));
        game.Enter(a);
        var visited = new List<Vector3Int>();
        // Records every cell the player enters from here on.
        Me.sprCtrl._mcell.OnChange(mcell => visited.Add(mcell.cell));

        // The tree itself has no path: the player walks up to it.
        ClickCell(Cell(6, 8));
        WaitAt(Cell(6, 7));

        // Straight up is blocked by the tree, so the walk goes around it.
        ClickCell(Cell(6, 9));
        WaitAt(Cell(6, 9));
        Assert.DoesNotContain(Cell(6, 8), visited);
        // One cell for the first walk, (6,7), plus four going around the tree, such as (7,7),
        // (7,8), (7,9), (6,9).
        Assert.Equal(5, visited.Count);
    }

    [Fact]
    public void PathFinderGivesStepsEmptyOrNull()
    {
        Account a = NewAccount(4, Cell(6, 6));
        game.Enter(a);
        SpriteController me = Me.sprCtrl;

        // The player's own cell gives an empty path, not null.
        Assert.Empty(PathFinder.GetPath(me, Cell(6, 6)));
        List<Vector3Int> path = PathFinder.GetPath(me, Cell(6, 9));
        // The path leaves out the start cell. A straight line would take 3 steps, and going around
        // the tree at (6,8) adds 2, giving 5.
        Assert.Equal(5, path.Count);
        Assert.Equal(Cell(6, 9), path.Last());
        Assert.DoesNotContain(Cell(6, 8), path);
        Assert.DoesNotContain(Cell(6, 6), path);
        // Onto the plateau, one floor up.
        Assert.Equal(Cell(9, 9, 1), PathFinder.GetPath(me, Cell(9, 9, 1)).Last());
        // A tree, a plinth two floors up (a step of one floor at most), a cell beyond the step limit.
        Assert.Null(PathFinder.GetPath(me, Cell(6, 8)));
        Assert.Null(PathFinder.GetPath(me, Cell(4, 6, 2)));
        Assert.Null(PathFinder.GetPath(me, Cell(0, 0)));
    }

    [Fact]
    public void AnotherPlayerIsSeenArrivingMovingAndLeaving()
    {
        Account a = NewAccount(4, Cell(6, 6));
        Account other = NewAccount(4, Cell(2, 2));
        game.Enter(a);
        MapController map = MapController.Get();

        using (var them = new OtherPlayer(game.port, other)) {
            // The client has to be told about the second player before it appears.
            them.Request("world.loadPlayers", new JObject());
            GameFixture.Wait(() => map.GetPlayerById(other.id)?.sprCtrl != null);
            Player seen = map.GetPlayerById(other.id);
            Assert.Equal(Cell(2, 2), seen.sprCtrl.cell);

            them.Request("world.movementStarted", new JObject { ["source"] = Json(Cell(2, 2)), ["target"] = Json(Cell(3, 2)) });
            // Either flag is accepted, because the move can finish before the first check.
            GameFixture.Wait(() => seen.sprCtrl.isMoving || seen.sprCtrl.cell != Cell(2, 2));
            them.Request("world.movementEnded", new JObject { ["cell"] = Json(Cell(4, 2)), ["facing"] = "BR" });
            // The end message places the sprite at its cell, (4,2), even though the start message
            // aimed at (3,2).
            GameFixture.Wait(() => seen.sprCtrl.cell == Cell(4, 2) && !seen.sprCtrl.isAutoMoving);

            // Its right-click menu (the invites themselves belong to the social jobs).
            CanvasSpriteHandler handler = CanvasController.Get().GetComponentsInChildren<CanvasSpriteHandler>(true)
                .First(h => h.owner == seen.sprCtrl.goSprite);
            // A right click on the other player's canvas handler opens its menu.
            handler.pointer.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            GameFixture.RunFor(0.1f);
            Assert.Equal(4, RightClickMenuController.Get().GetComponentsInChildren<RightClickItem>().Length);
        }
        // When the socket closes at the end of the using block, the second player leaves the
        // client's map.
        GameFixture.Wait(() => map.GetPlayerById(other.id) == null);
    }

    [Fact]
    public void StepOnAPortalToTheNextMap()
    {
        Account a = NewAccount(7, Cell(1, 6));
        game.Enter(a);

        // From (1,6) a step in -x lands on a portal to map 4, arriving at (10,6).
        GameFixture.Press(Key.A);
        GameFixture.WaitMap(4);
        Assert.Equal(Cell(10, 6), Me.sprCtrl.cell);
        Assert.Equal(4, (int)ServerCore(a)["current_map"]);
        MapController map = MapController.Get();
        // Map 4 has a single portal, at (11,6).
        Assert.Equal(Cell(11, 6), map.portals.Single().core.source_cell);
        // Every NPC that npcs.json places on map 4 exists at its position.
        foreach (JToken npc in GameServer.ReadData("npcs.json").Where(n => (int)n["map_id"] == 4)) {
            Assert.NotNull(map.GetNPC(npc["map_pos"].ToObject<Vector3Int>()));
        }
    }

    static Account AtTheDenEntrance(bool withAvatar)
    {
        return NewAccount(7, Cell(6, 10), p => {
            if (withAvatar) {
                // An avatar row is what makes the dungeon offer avatar mode.
                p["avatars"] = new JArray(new JObject { ["id"] = GameServer.NextId(), ["avatar_id"] = 1, ["level"] = 1, ["experience"] = 0 });
            }
        });
    }

    [Fact]
    public void EnterTheDungeonWithAnAvatarAndAUnit()
    {
        Account a = AtTheDenEntrance(true);
        game.Enter(a);

        // The step from (6,10) enters the den and opens the selection window.
        GameFixture.Press(Key.W);
        AvatarDungeonController select = CanvasController.AvatarDungeon();
        GameFixture.Wait(() => select.gameObject.activeInHierarchy);
        GameFixture.RunFor(0.5f);
        // Takes the first unit offered.
        UnitIcon unit = select.GetComponentsInChildren<UnitIcon>().First();
        unit.pointer.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        GameFixture.Click("Canvas/AvatarDungeon/btnConfirm");
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == "$avatar_confirm");
        GameFixture.RunFor(0.1f);
        ModalController.Get().GetModal().GetButtonOk().onClick.Invoke();

        // The dungeon's map is 21, and the player enters at (6,1).
        GameFixture.WaitMap(21);
        Assert.Equal(Cell(6, 1), Me.sprCtrl.cell);
        InstanceProgress progress = Me.instances.Single();
        Assert.Equal(1, progress.core.dungeon_id);
        // The instance records that it was entered with an avatar.
        Assert.True(progress.avatar);
        Assert.Equal(2, MapController.Get().monsters.Count);
    }

    [Fact]
    public void EnterTheDungeonInStoryMode()
    {
        Account a = AtTheDenEntrance(false);
        game.Enter(a);

        GameFixture.Press(Key.W);
        GameFixture.Wait(() => CanvasController.AvatarDungeon().gameObject.activeInHierarchy);
        GameFixture.RunFor(0.5f);
        GameFixture.Click("Canvas/AvatarDungeon/btnStoryMode");

        GameFixture.WaitMap(21);
        // Story mode enters the same dungeon without an avatar.
        Assert.False(Me.instances.Single().avatar);

        // Three cells from the guards, who step toward the player and show where they notice it.
        MapMonster guards = MapController.Get().monsters.Single(m => m.core.id == "m21-1");
        ClickCell(Cell(6, 5));
        WaitAt(Cell(6, 5));
        // The guards move from their post to (5,6).
        GameFixture.Wait(() => guards.sprCtrl.cell == Cell(5, 6));
        Assert.Contains(Cell(5, 3), guards.aggroArea);
    }

    [Fact]
    public void ActivateAFastTravelPointAndTravel()
    {
        Account a = NewAccount(4, Cell(6, 6), p => {
            ((JArray)p["maps"]).Add(new JObject { ["id"] = GameServer.NextId(), ["map_id"] = 10, ["fast_travel"] = true });
        });
        game.Enter(a);
        Assert.False(Me.IsFastTravelActive());

        // The first E activates this map's point, and the second opens the travel window with both
        // maps.
        GameFixture.Press(Key.E);
        GameFixture.Wait(() => Me.IsFastTravelActive());
        GameFixture.Press(Key.E);
        FastTravelController window = CanvasController.FastTravel();
        GameFixture.Wait(() => window.gameObject.activeInHierarchy && window.GetComponentsInChildren<FastTravelEntry>().Length == 2);
        GameFixture.RunFor(0.2f);
        FastTravelEntry summercity = window.GetComponentsInChildren<FastTravelEntry>().Single(e => e.map.id == 10);
        Assert.Equal(100, summercity.travelCost);
        summercity.transform.Find("btnEntry").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        GameFixture.WaitMap(10);
        Assert.Equal(Cell(6, 6), Me.sprCtrl.cell);
        // After the trip, 400 gold is left once the cost of 100 is paid, on the client and on the
        // server.
        Assert.Equal(400, Me.GetGold());
        Assert.Equal(400, (int)ServerCore(a)["currency_gold"]);
    }

    [Fact]
    public void FastTravelWithoutEnoughGoldIsRefused()
    {
        Account a = NewAccount(4, Cell(6, 6), p => {
            // 50 gold is below the cost of 100. Marking the current map's point active lets a
            // single E open the window.
            p["core"]["currency_gold"] = 50;
            p["maps"][0]["fast_travel"] = true;
            ((JArray)p["maps"]).Add(new JObject { ["id"] = GameServer.NextId(), ["map_id"] = 10, ["fast_travel"] = true });
        });
        game.Enter(a);

        GameFixture.Press(Key.E);
        FastTravelController window = CanvasController.FastTravel();
        GameFixture.Wait(() => window.gameObject.activeInHierarchy && window.GetComponentsInChildren<FastTravelEntry>().Length > 0);
        GameFixture.RunFor(0.2f);
        FastTravelEntry summercity = window.GetComponentsInChildren<FastTravelEntry>().Single(e => e.map.id == 10);
        Assert.False(summercity.canTravel);
        summercity.transform.Find("btnEntry").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        GameFixture.RunFor(1);
        // Refused locally: the client is still on map 4.
        Assert.Equal(4, MapController.Get().map_id);

        // Asked anyway, the server refuses too.
        var reply = Await(WorldService.UseFastTravel(10));
        Assert.False(reply.status);
        Assert.Equal("$not_enough_gold", reply.error);
        // The server leaves the gold untouched.
        Assert.Equal(50, (int)ServerCore(a)["currency_gold"]);
    }

    static T Await<T>(System.Threading.Tasks.Task<T> task)
    {
        // Engine frames keep running while it waits, and Result is read only once the task has
        // completed.
        GameFixture.Wait(() => task.IsCompleted);
        return task.Result;
    }

    /// <summary>
    /// The node at (3,4) clicked from (1,6): the player walks next to it and gathers for the time of
    /// its profession level (5 s at the required level); the loot counts into the running quest at
    /// once, and the profession gets its experience and a level.
    /// </summary>
    [Fact]
    public void GatherAResourceByClickForAQuest()
    {
        Account a = NewAccount(7, Cell(1, 6), p => {
            ((JArray)p["items"]).Add(new JObject { ["id"] = GameServer.NextId(), ["item_id"] = 130, ["qty"] = 2 });
            ((JArray)p["quests"]).Add(GameFixture.Quest(1, 1, 2));
            // 95 experience plus this gather's 10 makes 105.
            p["professions"][0]["experience"] = 95;
        });
        game.Enter(a);
        MapResource node = MapController.Get().GetResourceById(1);
        Assert.False(node.gathered);

        ClickCell(Cell(3, 4));
        // The bar over the node, then the loot.
        GameFixture.Wait(() => CanvasController.Get().GetComponentInChildren<FloatingFixedThing>() != null);
        // At 4.5 s the gather, which takes 5 s, has not yet paid out.
        GameFixture.RunFor(4.5f);
        Assert.Equal(2, Me.GetItemByItemId(130).core.qty);
        GameFixture.Wait(() => Me.GetItemByItemId(130).core.qty > 2);
        // The loot adds 1 or 2 to the 2 already held.
        Assert.InRange(Me.GetItemByItemId(130).core.qty, 3, 4);
        GameFixture.Wait(() => node.gathered);
        // The gain is also written to the chat history.
        Assert.Contains(ChatHistory.history, e => e.newItem?.item.core.id == 130);
        // 10 experience of the 100 that level 1 needs: level 2, with 5 over.
        Assert.Equal((2, 5), (Me.GetProfessionByProfessionId(1).core.level, Me.GetProfessionByProfessionId(1).core.experience));
        // The quest's progress follows the item count.
        GameFixture.Wait(() => Me.GetQuestByQuestId(1).progress[0].qty == Me.GetItemByItemId(130).core.qty);
        GameFixture.Press(Key.Q);
        // Q opens the quest log, and its line reads 3 of 3.
        Assert.Equal("3 / 3", GameFixture.Find<Transform>("Canvas/QuestLog").GetComponentInChildren<QuestLogItem>().transform.Find("txtProgress").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void GatheringIsRefusedWithoutTheLevelOrTheRoom()
    {
        // Node 2 (a thicket, herbalism 2) is at (10,2): the player faces it from (11,2).
        Account unskilled = NewAccount(7, Cell(11, 2));
        // Herbalism at level 1 cannot gather node 2, which needs level 2.
        game.Enter(unskilled);
        GameFixture.Press(Key.E);
        GameFixture.RunFor(0.5f);
        Assert.Null(Me.GetItemByItemId(130));
        string herbalism = Client.DB.profession.Find(x => x.id == 1).name;
        // The help message is the translation of a key with the profession name and the level
        // appended, separated by @.
        Assert.Equal(Translator.Translate($"$profession_level_required@{herbalism}@2"), CanvasController.HelpMessage().GetComponentInChildren<TextMeshProUGUI>(true).text);

        // The level is high enough now, but 50 of item 130 leaves no room, so the stack stays at
        // 50 and no gathering starts.
        Account full = NewAccount(7, Cell(11, 2), p => {
            p["professions"][0]["level"] = 2;
            ((JArray)p["items"]).Add(new JObject { ["id"] = GameServer.NextId(), ["item_id"] = 130, ["qty"] = 50 });
        });
        game.Enter(full);
        GameFixture.Press(Key.E);
        GameFixture.RunFor(2);
        Assert.Equal(50, Me.GetItemByItemId(130).core.qty);
        Assert.False(MapController.Get().GetResourceById(2).gathering);
    }

    [Fact]
    public void OpenTheWorldMap()
    {
        Account a = NewAccount(4, Cell(6, 6));
        game.Enter(a);

        GameFixture.Press(Key.M);
        WorldMapController window = CanvasController.WorldMap();
        GameFixture.Wait(() => window.gameObject.activeInHierarchy);
        // One location per map that is not a dungeon, which is a map with dungeon_id 0.
        GameFixture.Wait(() => window.GetComponentsInChildren<WorldMapLocation>().Length == Client.DB.map.Count(m => m.dungeon_id == 0));
    }

    /// <summary>
    /// The goblins at (3,8) clicked from (4,4): the player walks onto them and fights them; a strong
    /// swordsman beats both, and they count into "Goblins in the Fields" (one goblin beaten before).
    /// </summary>
    [Fact]
    public void GoblinsReachedByClickAreFoughtAndCountIntoTheQuest()
    {
        Account a = NewAccount(7, Cell(4, 4), p => {
            // Level 30 lets the single unit beat both goblins. Quest 1 is done, and quest 2 stands
            // at one goblin.
            p["units"][0]["core"]["level"] = 30;
            ((JArray)p["quests"]).Add(GameFixture.Quest(1, 1, 3, true));
            ((JArray)p["quests"]).Add(GameFixture.Quest(2, 2, 1));
        });
        game.Enter(a);

        ClickCell(Cell(3, 8));
        // The walk ends on the goblins and starts a battle, which the server also holds.
        GameFixture.Wait(() => BattleController.Get() != null, 15);
        Assert.NotNull(ServerBattle(a));
        var placement = GameFixture.Find<UnitPlacementController>("Canvas/Placement/UnitPlacement");
        GameFixture.Wait(() => placement.gameObject.activeInHierarchy, 20);
        GameFixture.RunFor(0.5f);
        // Selects the unit's box, then clicks (2,2) to place it there.
        placement.GetBoxById(Me.units[0].core.id).transform.Find("btnFrame").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        GameFixture.RunFor(0.1f);
        ClickCell(Cell(2, 2));
        GameFixture.Wait(() => placement.GetBoxById(Me.units[0].core.id).battlePlaced);
        GameFixture.Click("Canvas/Placement/EndPlacement");
        Confirm("$end_placement");

        // Each turn, every damage card the swordsman can cast goes on a goblin next to it.
        GameObject result = GameFixture.Find<Transform>("Canvas/Result").gameObject;
        while (true) {
            // Waits up to 30 s until either the result shows or a turn of the player's opens with
            // cards in hand.
            GameFixture.Wait(() => result.activeSelf || GameFixture.Find<Transform>("Canvas/Turn").gameObject.activeSelf && TurnActionsController.Get().handCards.Count > 0, 30);
            GameFixture.RunFor(0.3f);
            if (result.activeSelf) break;
            // ToList copies the hand because casting removes cards from it during the loop.
            foreach (BattleCard bCard in TurnActionsController.Get().handCards.Where(c => new[] { 10, 13, 20 }.Contains(c.card.core.id)).ToList()) {
                // A living enemy with no owner next to (2,2) by Manhattan distance: (2,3) gives 0
                // + 1 = 1.
                Battle.Unit goblin = ServerBattle(a).units.FirstOrDefault(u => u.owner == null && u.alive && Math.Abs(u.cell.x - 2) + Math.Abs(u.cell.y - 2) == 1);
                if (goblin == null || !bCard.canCast || result.activeSelf) continue;
                // The card's shortcut picks the digit key: shortcut 3 presses Digit3. If the card
                // does not end up selected, it is skipped.
                GameFixture.Press(Key.Digit0 + bCard.shortcut);
                if (!bCard.selected) continue;
                ClickCell(Cell(goblin.cell.x, goblin.cell.y));
                Confirm("$use_card");
                // The card is gone from the hand once cast. The result can also end the battle
                // first.
                GameFixture.Wait(() => !TurnActionsController.Get().handCards.Contains(bCard) || result.activeSelf);
                GameFixture.RunFor(0.3f);
            }
            if (result.activeSelf) break;
            // Asked while a turn still plays, the pass is not taken: then the next turn is waited for.
            GameFixture.Click("Canvas/Turn/PassTurn");
            // If no pass modal appears within 2 s, the loop goes back and waits for the next turn.
            if (!EngineRunner.RunUntil(() => ModalController.Get().GetModal()?.GetTitle() == "$pass_turn", 2)) continue;
            Confirm("$pass_turn");
            // After the pass, clicks the BR arrow.
            GameFixture.Find<ClickPointer>("Canvas/Arrows/BR/pointer").OnPointerClick(new PointerEventData(null));
            GameFixture.RunFor(0.5f);
        }
        Assert.Equal(Translator.Translate("$result_victory"), GameFixture.Find<TextMeshProUGUI>("Canvas/Result/Title").text);
        // Quest 2 goes from 1 to 3: both goblins count.
        GameFixture.Wait(() => Me.GetQuestByQuestId(2).progress[0].qty == 3);
        Assert.True(Me.GetQuestByQuestId(2).IsReady());
    }

    static Battle ServerBattle(Account a)
    {
        lock (GameServer.sync) {
            // The battle is looked up on the server under its lock.
            return BattleRoutes.Of(a);
        }
    }

    static void Confirm(string title)
    {
        // Waits for the modal with this title, runs a moment, presses OK, then runs a moment more
        // for the result.
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == title);
        GameFixture.RunFor(0.1f);
        ModalController.Get().GetModal().GetButtonOk().onClick.Invoke();
        GameFixture.RunFor(0.1f);
    }

    /// <summary>
    /// Summercity's fast-travel point clicked from (6,9): reached, it activates once, with no alert.
    /// </summary>
    [Fact]
    public void AFastTravelPointReachedByClickActivatesOnce()
    {
        Account a = NewAccount(10, Cell(6, 9));
        game.Enter(a);

        // Counts the chat entries that carry the activation message, so a second activation would
        // show as a second entry.
        Func<int> activated = () => ChatHistory.history.Count(e => e.message?.Contains("$fasttravel_modals_activated_title") == true);
        int before = activated();
        ClickCell(Cell(6, 6));
        WaitAt(Cell(6, 6));
        GameFixture.Wait(() => Me.IsFastTravelActive());
        GameFixture.RunFor(1);
        Assert.Null(ModalController.Get().GetModal());
        // Exactly one activation, with no modal.
        Assert.Equal(before + 1, activated());
        lock (GameServer.sync) {
            // The server saved map 10's point as active.
            Assert.True((bool)a.player["maps"].Single(m => (int)m["map_id"] == 10)["fast_travel"]);
        }
    }

    /// <summary>
    /// A click-walk that ends in a battle or a gather leaves the player there on the server too: from
    /// where it stopped, with no step between, the goblins at (3,8) that came back and the node at (3,4),
    /// full again, are reached.
    /// </summary>
    [Fact]
    public void AClickWalksInteractionLeavesThePlayerWhereItStopped()
    {
        Account a = NewAccount(7, Cell(1, 5));
        game.Enter(a);

        // The goblins "m7-1" are on map 7 again after the previous battle.
        Func<bool> goblinsBack = () => MapController.Get()?.monsters.Any(m => m.core.id == "m7-1") == true;
        for (int i = 0; i < 2; i++) {
            GameFixture.Wait(goblinsBack, 40);
            ClickCell(Cell(3, 8));
            GameFixture.Wait(() => BattleController.Get() != null, 15);
            // Escape opens the settings. If that press did not leave them open, a second press is
            // sent.
            GameFixture.Press(Key.Escape);
            if (!GameFixture.Find<Transform>("Canvas/Settings").gameObject.activeSelf) GameFixture.Press(Key.Escape);
            GameFixture.Click("Canvas/Settings/goContents/General/btnLeaveBattle");
            Confirm("$leave_battle");
            // Leaving the battle returns the player to map 7 from where the walk stopped.
            GameFixture.WaitMap(7);
        }

        MapResource node = MapController.Get().GetResourceById(1);
        // Waits up to 70 s for the node to come back before clicking it.
        GameFixture.Wait(() => !node.gathered, 70);
        ClickCell(Cell(3, 4));
        // The second gather is reached from where the first one left the player.
        GameFixture.Wait(() => node.gathered, 15);
        GameFixture.Wait(() => !node.gathered, 70);
        ClickCell(Cell(3, 4));
        GameFixture.Wait(() => node.gathered, 15);
    }
}
