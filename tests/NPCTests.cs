/*
 * NPC behaviour is driven end to end through the running client: each test registers a fresh
 * account on the in-process game server, logs in beside an NPC, and plays the scene with simulated
 * key presses and clicks. Results are then checked twice: once in client state (MyPlayer,
 * canvases, modals) and once in the server's JSON for that account. Every read or write of server
 * data goes through GameServer.sync, because the server runs alongside the client. Tests that need
 * quest or inn state seed it through Enter's setup callback, which runs before the account becomes
 * visible to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// NPCs: talk, quests, the inn, gifts and the shop, from the map against the server stand-in.
/// </summary>
[Collection("Engine")]
public class NPCTests
{
    /// <summary>
    /// Shared engine fixture from the "Engine" collection; every test starts its own login session
    /// through it.
    /// </summary>
    readonly GameFixture game;

    public NPCTests(GameFixture game)
    {
        this.game = game;
    }

    #region helpers

    /// <summary>
    /// A new player standing at (x, y) of the map, facing (as it enters) the cell x - 1, where an NPC
    /// stands; setup changes its server state before it logs in.
    /// </summary>
    Account Enter(int map_id, int x, int y, Action<Account> setup = null)
    {
        // Builds a random letter tag from the first 8 hex digits of a GUID by mapping each char to
        // 'a' + code % 16. For example, '0' (48) becomes 'a', '9' (57) becomes 'j' and 'f' (102)
        // becomes 'g', so every tag uses only the letters a to j.
        string tag = new string(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('a' + c % 16)).ToArray());
        var a = new Account { id = GameServer.NextId(), email = tag + "@npc.example", password = "npc123" };
        a.player = Account.NewPlayer(a.id, "Npc " + tag, new JObject { ["body"] = 1, ["hair_style"] = 1, ["hair_color"] = 60, ["hair_shade"] = 1 });
        // Map and cell are written into the account before login, so the client spawns straight
        // onto the NPC's map.
        a.core["current_map"] = map_id;
        a.core["current_cell"] = new JObject { ["x"] = x, ["y"] = y, ["z"] = 0 };
        // Setup runs while the account is still private to this test, so it can change the player
        // JSON without taking the lock.
        setup?.Invoke(a);
        // The account list is shared with the server thread, so the add is done under the same
        // lock OnServer uses.
        lock (GameServer.sync) {
            GameServer.accounts.Add(a);
        }

        game.StartGame();
        GameFixture.SubmitLogin(a.email, a.password);
        // Login counts as finished only once the map, the player sprite, player input and the NPC
        // at the facing cell (x - 1, y) all exist, so a following E press reaches the NPC. It
        // allows up to 15 instead of the default limit.
        GameFixture.Wait(() => MapController.Get()?.map_id == map_id && MyPlayer.Get().sprCtrl != null
            && Controls.Get()?.actionsInput.Player.enabled == true && MapController.Get().GetNPC(new Vector3Int(x - 1, y, 0)) != null, 15);
        return a;
    }

    static void ClickPointer(ClickPointer pointer)
    {
        // Sends a left-button click event directly to the pointer component, skipping raycasts,
        // then lets the UI run briefly.
        pointer.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        GameFixture.RunFor(0.2f);
    }

    static string Content()
    {
        return GameFixture.Find<TextMeshProUGUI>("Canvas/NPCTalk/txtContent").text;
    }

    static bool Talking()
    {
        return CanvasController.NPCTalk().gameObject.activeSelf && CanvasController.NPCTalk().npc != null;
    }

    static List<string> Options()
    {
        // Labels of the option entries currently listed under the talk window, in list order, so
        // index 0 is the option picked by Digit1.
        return GameFixture.Find<Transform>("Canvas/NPCTalk/goOptionsList").GetComponentsInChildren<NpcOptionEntry>()
            .Select(o => Text(o, "txtLabel")).ToList();
    }

    static Modal WaitModal(string title)
    {
        // The match is a prefix match on the raw title key, because the shown title may carry more
        // text after it.
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle()?.StartsWith(title) == true);
        GameFixture.RunFor(0.1f);
        return ModalController.Get().GetModal();
    }

    static void Ok(Modal modal)
    {
        modal.GetButtonOk().onClick.Invoke();
        GameFixture.RunFor(0.2f);
    }

    static T Await<T>(Task<T> task)
    {
        // Waits for completion through GameFixture.Wait before reading Result; a faulted task
        // makes Result throw an AggregateException.
        GameFixture.Wait(() => task.IsCompleted);
        return task.Result;
    }

    static T OnServer<T>(Func<T> read)
    {
        lock (GameServer.sync) {
            return read();
        }
    }

    static int ServerGold(Account a)
    {
        // Reads through OnServer so the server cannot change the JSON during the read.
        return OnServer(() => (int)a.core["currency_gold"]);
    }

    static int ServerCount(Account a, int item_id)
    {
        // Adds qty across every row with that item_id, so stacks split over several rows count
        // together; no rows gives 0.
        return OnServer(() => a.player["items"].Where(i => (int)i["item_id"] == item_id).Sum(i => (int)i["qty"]));
    }

    static int ClientCount(int item_id)
    {
        // Client-side counterpart of ServerCount, summed over MyPlayer's item list.
        return MyPlayer.Get().items.Where(i => i.core.item_id == item_id).Sum(i => i.core.qty);
    }

    /// <summary>
    /// The GM's "/item" typed in the chat (the player is a GM): the items come, and the quests
    /// counting them move on.
    /// </summary>
    static void GmItem(int item_id, int qty)
    {
        TMP_InputField input = GameFixture.Find<TMP_InputField>("Canvas/Chat/inputMessage");
        // Clicks the chat input first to focus it, so the Enter press submits the typed command
        // instead of being handled as a game key.
        input.OnPointerClick(new PointerEventData(EventSystem.current));
        input.text = $"/item {item_id} {qty}";
        GameFixture.Press(Key.Enter);
    }

    static List<QuestLogItem> QuestLogItems()
    {
        return GameFixture.Find<Transform>("Canvas/QuestLog").GetComponentsInChildren<QuestLogItem>().ToList();
    }

    static string Text(Component c, string child)
    {
        return c.transform.Find(child).GetComponent<TextMeshProUGUI>().text;
    }

    static void Hurt(Account a)
    {
        foreach (JToken unit in a.player["units"]) {
            // Sets pr_hp to 0.5 on every unit; the inn tests expect rest to raise it to 1.
            unit["core"]["pr_hp"] = 0.5;
        }
    }

    static ShopItemEntry ShopRow(int item_id)
    {
        // Shop rows may build after the window opens, so this waits for the row before taking the
        // first match.
        GameFixture.Wait(() => CanvasController.Shop().GetComponentsInChildren<ShopItemEntry>().Any(e => e.sItem.core.item_id == item_id));
        return CanvasController.Shop().GetComponentsInChildren<ShopItemEntry>().First(e => e.sItem.core.item_id == item_id);
    }

    static ItemIcon PlayerListIcon(int item_id)
    {
        // Hidden icons are skipped, so an icon left inactive in the list with a matching item is
        // never chosen.
        return GameFixture.Find<Transform>("Canvas/Shop/playerItemList").GetComponentsInChildren<ItemIcon>()
            .First(i => i.gameObject.activeSelf && i.pItem?.core.item_id == item_id);
    }

    /// <summary>
    /// Talks to the merchant below and picks the shop option.
    /// </summary>
    static void OpenShop()
    {
        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        // Guards that the NPC below is the merchant before Digit1 picks its first option, the
        // shop.
        Assert.Contains("Fine wares", Content());
        GameFixture.Press(Key.Digit1);
        GameFixture.Wait(() => CanvasController.Shop().gameObject.activeSelf);
    }

    #endregion

    [Fact]
    public void TalkToTheCaptainWithOptionsAndAVarBranch()
    {
        // The player stands at (7, 4) on map 10, facing the captain at (6, 4).
        Account a = Enter(10, 7, 4);

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        Assert.Equal("Halt! I am Captain Rell of the Summercity guard.", Content());
        // The greeting has no options; Enter moves to the next line, which offers three.
        Assert.Empty(Options());
        GameFixture.Press(Key.Enter);
        Assert.Equal("Are you new in town?", Content());
        Assert.Equal(3, Options().Count);

        GameFixture.Press(Key.Digit1);
        Assert.Equal("Welcome, then. Keep out of trouble.", Content());
        // Waits until the var exists on the server, because the second talk below only takes the
        // other branch once it does.
        GameFixture.Wait(() => OnServer(() => a.player["vars"].Any(v => (string)v["key"] == "met_captain")));
        GameFixture.Press(Key.Enter);
        Assert.False(Talking());

        // the var set above takes the other branch
        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        Assert.Equal("Good to see you again, traveler.", Content());
        GameFixture.Press(Key.Escape);
        Assert.False(Talking());
    }

    [Fact]
    public void TheCaptainsSparringOptionAsksTheServerForABattle()
    {
        Account a = Enter(10, 7, 4);

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        GameFixture.Press(Key.Enter);
        // Digit2 picks the second option, the sparring battle, which asks for confirmation in a
        // modal.
        GameFixture.Press(Key.Digit2);
        Ok(WaitModal("$npc_battle_title"));

        GameFixture.Wait(() => OnServer(() => BattleRoutes.Of(a)) != null);
        Assert.Equal("npc", OnServer(() => BattleRoutes.Of(a).kind));
        // The client records which NPC battle it asked for; these values come from the captain's
        // option.
        Assert.Equal(4, MyPlayer.Get().npcBattleId);
        Assert.Equal("spar", MyPlayer.Get().npcBattleCode);
    }

    [Fact]
    public void AcceptAQuestTurnItInWithAPickedRewardAndAbandonTheNext()
    {
        // GM rights are needed for the /item chat command used by GmItem.
        Account a = Enter(4, 6, 4, x => x.gm = true);

        // the Elder offers the first quest
        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        Assert.Contains("Leaves for the Elder", Options().Single());
        GameFixture.Press(Key.Digit1);
        Assert.Equal("Moonleaves grow in the fields to the east. Can you gather three for me?", Content());
        GameFixture.Press(Key.Digit1);
        GameFixture.Wait(() => Content() == "Thank you. Come back when you have them.");
        GameFixture.Press(Key.Enter);
        Assert.False(Talking());

        GameFixture.Press(Key.Q);
        QuestLogItem entry = QuestLogItems().Single();
        // The quest needs three moonleaves (item 130) and the player has none yet.
        Assert.Equal("0 / 3", Text(entry, "txtProgress"));

        // its progress comes as moonleaves are gathered
        GmItem(130, 3);
        GameFixture.Wait(() => QuestLogItems().Count == 1 && Text(QuestLogItems()[0], "txtProgress") == "3 / 3");
        GameFixture.Press(Key.Escape);

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        GameFixture.Press(Key.Digit1);
        Assert.Equal("You found them! Choose your reward.", Content());
        GameFixture.Press(Key.Enter);
        GameFixture.Wait(() => CanvasController.RewardPicker().gameObject.activeSelf);
        PlayerQuest pQuest = MyPlayer.Get().GetQuestByQuestId(1);
        // Picks reward id 2 instead of the default. This choice leads to three of item 121 and
        // none of item 110; item 110 is what turning in with choice 1 gives in
        // QuestsAreRefusedOutOfOrder.
        ClickPointer(pQuest.rewards.Find(r => r.id == 2).itemIcon.clickPointer);
        GameFixture.Click("Canvas/RewardPicker/btnComplete");

        GameFixture.Wait(() => pQuest.IsDone());
        Assert.Equal(3, ClientCount(121));
        // Turning in consumed the three moonleaves.
        Assert.Equal(0, ClientCount(130));
        // 550 is the starting 500 gold (RestAtTheInn goes 500 - 20 = 480) plus the quest's 50 gold
        // reward.
        Assert.Equal(550, MyPlayer.Get().GetGold());
        Assert.Equal(550, ServerGold(a));
        Assert.Equal(3, ServerCount(a, 121));
        Assert.Equal(0, ServerCount(a, 110));

        // the next quest of the chain opens; taken, then abandoned from the quest log
        GameFixture.Wait(() => !Talking());
        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        Assert.Contains("Goblins in the Fields", Options().Single());
        GameFixture.Press(Key.Digit1);
        GameFixture.Press(Key.Digit1);
        GameFixture.Wait(() => Content() == "Take these draughts. Be careful.");
        GameFixture.Press(Key.Enter);
        GameFixture.Wait(() => !Talking());

        GameFixture.Press(Key.Q);
        entry = QuestLogItems().Single();
        Assert.Contains("Goblins in the Fields", Text(entry, "txtTitle"));
        ClickPointer(GameFixture.Find<ClickPointer>("Canvas/QuestLog/goListQuests/" + entry.name + "/pointer"));
        GameFixture.Click("Canvas/QuestDetails/btnAbandon");
        Ok(WaitModal("$abandon_quest_title"));

        GameFixture.Wait(() => MyPlayer.Get().GetQuestByQuestId(2) == null);
        Assert.Empty(QuestLogItems());
        // Only the finished quest 1 stays in the server's quest list; abandoning quest 2 removed
        // it there as well.
        Assert.Equal(new[] { 1 }, OnServer(() => a.player["quests"].Select(q => (int)q["core"]["quest_id"]).ToArray()));
    }

    /// <summary>
    /// "Goblins in the Fields" with its three goblins beaten pays, among its rewards, the fox avatar.
    /// </summary>
    [Fact]
    public void TheGoblinQuestPaysAnAvatar()
    {
        // The setup seeds the quest list so that the Elder's first option turns in quest 2.
        Enter(4, 6, 4, x => {
            ((JArray)x.player["quests"]).Add(GameFixture.Quest(1, 1, 3, true));
            ((JArray)x.player["quests"]).Add(GameFixture.Quest(2, 2, 3));
        });

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        GameFixture.Press(Key.Digit1);
        Assert.Equal("The fields are safe again. Take this.", Content());
        GameFixture.Press(Key.Enter);
        GameFixture.Wait(() => CanvasController.RewardPicker().gameObject.activeSelf);
        // Completes without clicking a reward, so the default choice is used.
        GameFixture.Click("Canvas/RewardPicker/btnComplete");
        GameFixture.Wait(() => MyPlayer.Get().GetQuestByQuestId(2).IsDone());
        Assert.Contains(MyPlayer.Get().avatars, v => v.core.avatar_id == 1);
    }

    [Fact]
    public void QuestsAreRefusedOutOfOrder()
    {
        Account a = Enter(4, 6, 4, x => x.gm = true);

        // Checks run in order: quest 2 cannot be taken before quest 1, and quest 1 cannot be
        // turned in before it is taken.
        Assert.Equal("$quest_not_found", Await(PlayerService.AddQuest(2, 1)).error);
        Assert.Equal("$quest_not_found", Await(PlayerService.TurnQuest(1, 1, new Dictionary<int, int>())).error);
        Assert.True(Await(PlayerService.AddQuest(1, 1)).status);
        // With the quest taken but no moonleaves, turning in with reward choice 1 fails on items.
        Assert.Equal("$item_notenough", Await(PlayerService.TurnQuest(1, 1, new Dictionary<int, int> { { 1, 1 } })).error);
        GmItem(130, 3);
        // With the items present, an empty reward choice is refused, so a choice must be sent.
        Assert.Equal("$quest_rewards_failed", Await(PlayerService.TurnQuest(1, 1, new Dictionary<int, int>())).error);
        Assert.Equal("$item_notinquest", Await(NPCService.PlayerItem(1, 9)).error);

        // This final turn-in, with choice 1, succeeds; the added reward item comes back with a
        // real player_item_id.
        WsAfterQuest turned = Await(PlayerService.TurnQuest(1, 1, new Dictionary<int, int> { { 1, 1 } }));
        Assert.True(turned.completed);
        Assert.Contains(turned.addedItems, i => i.rtype == QuestRewardType.ITEM && i.item_id == 110 && i.player_item_id > 0);
        Assert.Contains(turned.addedItems, i => i.rtype == QuestRewardType.GOLD && i.amount == 50);
        Assert.Equal(0, turned.removedItems.Single().amount);
    }

    [Fact]
    public void RestAtTheInn()
    {
        Account a = Enter(4, 9, 6, x => {
            Hurt(x);
            ((JArray)x.player["vars"]).Add(new JObject { ["key"] = "inn_gift", ["value"] = "goto" });
        });
        Assert.All(MyPlayer.Get().units, u => Assert.Equal(0.5f, u.core.pr_hp));

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        Assert.Equal("Rest your feet, traveler. A bed costs 20 gold.", Content());
        GameFixture.Press(Key.Digit1);

        // The bed costs 20, so gold goes from 500 to 480; the wait allows up to 15 for the round
        // trip.
        GameFixture.Wait(() => MyPlayer.Get().GetGold() == 480, 15);
        Assert.All(MyPlayer.Get().units, u => Assert.Equal(1f, u.core.pr_hp));
        Assert.Equal(480, ServerGold(a));
        Assert.All(OnServer(() => a.player["units"].Select(u => (float)u["core"]["pr_hp"]).ToList()), hp => Assert.Equal(1f, hp));
    }

    [Fact]
    public void TheInnRefusesWithoutTheGold()
    {
        Account a = Enter(4, 9, 6, x => {
            Hurt(x);
            // 10 gold is less than the bed's 20.
            x.core["currency_gold"] = 10;
            ((JArray)x.player["vars"]).Add(new JObject { ["key"] = "inn_gift", ["value"] = "goto" });
        });

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        GameFixture.Press(Key.Digit1);
        // The refusal text is built from a translation key with @-separated arguments: the price
        // 20, the gold held 10 and the rest action key.
        Assert.Equal(Translator.Translate("$not_enough_gold_action@20@10@$action_rest"), Content());
        GameFixture.Press(Key.Enter);
        Assert.False(Talking());
        Assert.Equal(10, ServerGold(a));
        Assert.Equal(0.5f, MyPlayer.Get().units[0].core.pr_hp);

        // the server refuses too, with the gold to roll back to
        WsFallbackData refused = Await(NPCService.RestUnits(2));
        Assert.Equal("$not_enough_gold", refused.error);
        // The refusal carries the server's gold so the client can reset to it.
        Assert.Equal(10, refused.core.currency_gold);
        Assert.Equal(0.5f, OnServer(() => (float)a.player["units"][0]["core"]["pr_hp"]));
    }

    [Fact]
    public void ReceiveTheInnkeepersGiftOnce()
    {
        Account a = Enter(4, 9, 6);

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        // The first talk with no inn_gift var hands out the gift and lists one received item row.
        Assert.Equal(Translator.Translate("$new_itens_received:"), Content());
        Assert.Single(GameFixture.Find<Transform>("Canvas/NPCTalk/goItemList").GetComponentsInChildren<NPCItemRow>());
        Assert.Equal(1, ClientCount(121));
        GameFixture.Wait(() => ServerCount(a, 121) == 1);
        // The server stores "goto" in inn_gift, which sends later talks to the rest offer.
        Assert.Equal("goto", OnServer(() => (string)a.player["vars"].Single(v => (string)v["key"] == "inn_gift")["value"]));
        GameFixture.Press(Key.Escape);

        GameFixture.Press(Key.E);
        GameFixture.Wait(Talking);
        Assert.Equal("Rest your feet, traveler. A bed costs 20 gold.", Content());
        // The second talk gives nothing more on either side.
        Assert.Equal(1, ClientCount(121));
        Assert.Equal(1, ServerCount(a, 121));
    }

    [Fact]
    public void BrowseBuyAndSellAtTheShop()
    {
        Account a = Enter(4, 5, 8);
        OpenShop();

        // One row is shown for each item of the first shop in shops.json.
        Assert.Equal(OnServer(() => ((JArray)GameServer.ReadData("shops.json"))[0]["items"].Count()),
            CanvasController.Shop().GetComponentsInChildren<ShopItemEntry>().Length);

        ItemIcon cap = ShopRow(106).itemIcon;
        // Hovering the icon shows the translated item name as its tooltip.
        Assert.Equal(Translator.Translate(cap.item.core.name), GameFixture.HoverItem(cap));

        // a leather cap (60 gold) comes with a temporary id that the server's reply makes real
        ClickPointer(ShopRow(106).pointer);
        Ok(WaitModal("$buying_item"));
        // Gold is taken at once on the client (500 - 60 = 440), before the server replies.
        Assert.Equal(440, MyPlayer.Get().GetGold());
        // A positive id means the server's reply has replaced the temporary id.
        GameFixture.Wait(() => MyPlayer.Get().GetItemByItemId(106)?.core.id > 0);
        int cap_id = MyPlayer.Get().GetItemByItemId(106).core.id;
        Assert.Equal(106, OnServer(() => (int)a.player["items"].Single(i => (int)i["id"] == cap_id)["item_id"]));
        Assert.Equal(440, ServerGold(a));

        // selling the three red tonics (4 gold each)
        GameFixture.RunFor(0.3f);
        // One click sells the whole stack: 440 + 3 × 4 = 452.
        ClickPointer(PlayerListIcon(120).clickPointer);
        Ok(WaitModal("$selling_item"));
        Assert.Equal(452, MyPlayer.Get().GetGold());
        Assert.Equal(0, ClientCount(120));
        GameFixture.Wait(() => ServerCount(a, 120) == 0);
        Assert.Equal(452, ServerGold(a));
    }

    [Fact]
    public void BuyingWithoutTheGoldIsRefused()
    {
        Account a = Enter(4, 5, 8, x => x.core["currency_gold"] = 50);
        OpenShop();

        // the cap's price is shown as unaffordable and a click does nothing
        ShopItemEntry cap = ShopRow(106);
        // 50 gold is below the cap's 60, so the row is marked unaffordable and a click opens no
        // modal.
        Assert.False(cap.canBuy);
        ClickPointer(cap.pointer);
        Assert.Null(ModalController.Get().GetModal());
        Assert.Equal(50, MyPlayer.Get().GetGold());

        // the server refuses what the client thought it could pay, and the client rolls back
        lock (GameServer.sync) {
            // The server's gold drops to 10 while the client still shows 50, so the client will
            // let a purchase start that the server will refuse.
            a.core["currency_gold"] = 10;
        }
        // Item 112 is bought from the shop; the player already holds five of it.
        ClickPointer(ShopRow(112).pointer);
        Ok(WaitModal("$buying_item"));
        Modal alert = WaitModal("$buying_item_failed");
        Assert.Equal("$not_enough_gold", alert.GetDescription());
        // After the refusal the client takes the server's 10 gold rather than its earlier 50, and
        // its item count stays at five.
        Assert.Equal(10, MyPlayer.Get().GetGold());
        Assert.Equal(5, ClientCount(112));
        Assert.Equal(5, ServerCount(a, 112));
    }
}
