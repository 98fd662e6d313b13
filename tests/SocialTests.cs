using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WebSocketSharp;
using Xunit;

/// <summary>
/// Party, trade, duel and PVP arena between two players. The game's user is a new account made on
/// the login scene; the other user is a plain WebSocket client speaking the server's protocol from
/// the test, since one engine runs only one game client per process.
/// </summary>
[Collection("Engine")]
public class SocialTests
{
    readonly GameFixture game;

    public SocialTests(GameFixture game)
    {
        this.game = game;
    }

    /// <summary>
    /// The other user: registers a new account and shows up on the start map.
    /// </summary>
    sealed class Peer : RemotePlayer
    {
        public readonly int id;
        public readonly string name = "Peer " + Tag();
        public readonly JObject player;

        public Peer(int port) : base(port)
        {
            player = (JObject)Request("auth.register", new { email = Tag() + "@demo.example", password = "secret", charname = name, body = 1, hair_style = 1, hair_color = 60, hair_shade = 1 })["data"];
            id = (int)player["core"]["id"];
            Request("world.loadPlayers");
        }

        public int ItemId(int item_id)
        {
            return (int)player["items"].First(i => (int)i["item_id"] == item_id)["id"];
        }
    }

    static string Tag()
    {
        return new string(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('a' + c % 16)).ToArray());
    }

    static void Type(string path, string text)
    {
        GameFixture.Find<TMP_InputField>(path).text = text;
    }

    /// <summary>
    /// The other user is on the start map; the game's user registers a new account, lands there
    /// and sees the other.
    /// </summary>
    Peer Enter()
    {
        var peer = new Peer(game.port);
        game.StartGame();
        GameFixture.Click("Canvas/Splash/btnRegister");
        GameFixture.RunFor(0.2f);
        string tag = Tag();
        Type("Canvas/Register/inputEmail", tag + "@demo.example");
        Type("Canvas/Register/inputEmailConfirmation", tag + "@demo.example");
        Type("Canvas/Register/inputPassword", "secret");
        Type("Canvas/Register/inputPasswordConfirmation", "secret");
        Type("Canvas/Register/inputCharname", "Player " + tag);
        GameFixture.Click("Canvas/Register/btnSubmit");
        GameFixture.Wait(() => SplashController.Get() == null && MyPlayer.Get().loaded && MyPlayer.Get().sprCtrl != null && Controls.Get()?.actionsInput.Map.enabled == true);
        GameFixture.RunFor(0.2f);
        GameFixture.Wait(() => MapController.Get().GetPlayerById(peer.id) != null);
        return peer;
    }

    static Account AccountOf(int id)
    {
        return GameServer.accounts.First(a => a.id == id);
    }

    /// <summary>
    /// Picks an entry of the right-click menu once it is shown (its buttons listen from their first
    /// frame on).
    /// </summary>
    static void PickMenu(int entry)
    {
        GameFixture.RunFor(0.1f);
        RightClickItem item = RightClickMenuController.Get().GetComponentsInChildren<RightClickItem>()[entry];
        item.transform.Find("btnItem").GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Right-clicks the other player's name on the map: 0 invite, 1 whisper, 2 trade, 3 duel.
    /// </summary>
    static void RightClickPlayer(Peer peer, int entry)
    {
        MapController.Get().ShowPlayerRightClickMenu(MapController.Get().GetPlayerById(peer.id).core);
        PickMenu(entry);
    }

    /// <summary>
    /// Answers the modal of that title with its yes (ok) or no button.
    /// </summary>
    static void Answer(string title, bool yes)
    {
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == title);
        GameFixture.RunFor(0.1f);
        Modal modal = ModalController.Get().GetModal();
        (yes ? modal.GetButtonOk() : modal.transform.Find("btnNo").GetComponent<Button>()).onClick.Invoke();
    }

    static List<PartyEntry> PartyFrame()
    {
        return GameFixture.Find<PartyController>("Canvas/Party").GetComponentsInChildren<PartyEntry>().Where(e => e != null).ToList();
    }

    static int ChatChannels()
    {
        return GameFixture.Find<TMP_Dropdown>("Canvas/Chat/ddChannel").options.Count;
    }

    [Fact]
    public void PartyInviteChatKickLeave()
    {
        using Peer peer = Enter();
        int me = MyPlayer.ID();

        // declined
        RightClickPlayer(peer, 0);
        Assert.Equal(me, (int)peer.WaitPush("party.invite")["player_id"]);
        peer.Request("party.inviteResponse", new { player_id = me, accept = false });
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetDescription() == "$party_invite_declined@" + peer.name);

        // accepted: the frame shows both, and the party channel opens
        RightClickPlayer(peer, 0);
        peer.WaitPush("party.invite");
        peer.Request("party.inviteResponse", new { player_id = me, accept = true });
        Assert.Equal(2, peer.WaitPush("party.data")["players"].Count());
        GameFixture.Wait(() => PartyFrame().Count == 2 && PartyService.inParty);
        Assert.Equal(me, PartyService.partyData.leader_id);
        Assert.Equal(3, ChatChannels());
        peer.Request("chat.send", new { channel = "p", message = "hello group" });
        GameFixture.Wait(() => ChatHistory.history.Exists(e => e.channel == "p" && e.message == "hello group"));

        // the leader kicks the other from the other's entry; a party of one is no more
        PartyEntry other = PartyFrame().First(e => e.transform.Find("txUsername").GetComponent<TextMeshProUGUI>().text == peer.name);
        other.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
        PickMenu(0);
        Answer("$party_kick", true);
        Assert.Equal(JTokenType.Null, peer.WaitPush("party.data").Type);
        GameFixture.Wait(() => PartyFrame().Count == 0 && !PartyService.inParty);
        Assert.Equal(2, ChatChannels());

        // invited by the other, accepted in the modal; then leaving from the own entry
        peer.Request("party.invite", new { player_id = me });
        Answer("$party_invited", true);
        GameFixture.Wait(() => PartyFrame().Count == 2);
        Assert.Equal(peer.id, PartyService.partyData.leader_id);
        PartyEntry mine = PartyFrame().First(e => e.transform.Find("txUsername").GetComponent<TextMeshProUGUI>().text != peer.name);
        mine.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
        PickMenu(0);
        Answer("$party_leave", true);
        GameFixture.Wait(() => PartyFrame().Count == 0 && !PartyService.inParty);
        lock (GameServer.sync)
        {
            Assert.Null(SocialRoutes.PartyOf(AccountOf(peer.id)));
        }
    }

    /// <summary>
    /// Drags the stack of that item from the inventory onto the user's side of the trade.
    /// </summary>
    static void DragIntoTrade(int item_id)
    {
        ItemList list = GameFixture.Find<ItemList>("Canvas/Trade/inventoryList");
        FieldInfo entries = typeof(ItemList).GetField("entries", BindingFlags.NonPublic | BindingFlags.Instance);
        Func<ItemListEntry> entry = () => ((List<ItemListEntry>)entries.GetValue(list)).Find(e => e.pItemBase.core.item_id == item_id);
        GameFixture.Wait(() => entry() != null);
        DragPointer drag = entry().itemIcon.dragPointer;
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(1200, 600) };
        drag.OnBeginDrag(data);
        Mouse.current.MoveTo(data.position, GameFixture.Find<Transform>("Canvas/Trade/myBlock/tPlayer").gameObject);
        drag.OnDrag(data);
        drag.OnEndDrag(data);
    }

    static bool TradeOpen()
    {
        return GameFixture.Find<TradeController>("Canvas/Trade").gameObject.activeSelf;
    }

    [Fact]
    public void TradeItemsAndGoldBothWaysAndCancel()
    {
        using Peer peer = Enter();
        int me = MyPlayer.ID();

        RightClickPlayer(peer, 2);
        peer.WaitPush("trade.invite");
        peer.Request("trade.inviteResponse", new { player_id = me, accept = true });
        string trade_id = (string)peer.WaitPush("trade.start")["id"];
        GameFixture.Wait(TradeOpen);

        // the user offers the sword and 100 gold; the other 2 draughts and 50 gold
        DragIntoTrade(101);
        Assert.Equal(1, (int)peer.WaitPush("trade.item")["amount"]);
        Type("Canvas/Trade/myBlock/inputGold", "100");
        GameFixture.Click("Canvas/Trade/myBlock/btnGold");
        Assert.Equal(100, (int)peer.WaitPush("trade.gold")["amount"]);
        JObject refused = peer.Request("trade.updateItem", new { trade_id, player_item_id = peer.ItemId(112), item_id = 112, amount = 99 });
        Assert.Equal("$item_notenough", (string)refused["error"]);
        Assert.Equal(2, refused["trade"].Count());
        Assert.True((bool)peer.Request("trade.updateItem", new { trade_id, player_item_id = peer.ItemId(112), item_id = 112, amount = 2 })["status"]);
        Assert.True((bool)peer.Request("trade.updateGold", new { trade_id, gold = 50 })["status"]);
        GameFixture.Wait(() => GameFixture.Find<TradeBlock>("Canvas/Trade/otherBlock").rows.Count == 1
            && GameFixture.Find<TMP_InputField>("Canvas/Trade/otherBlock/inputGold").text == "50");
        ItemIcon draughts = GameFixture.Find<TradeBlock>("Canvas/Trade/otherBlock").rows[0].itemIcon;
        Assert.Equal(Translator.Translate(draughts.item.core.name), GameFixture.HoverItem(draughts));

        // ready, then agree, on both sides: the offers change hands
        GameFixture.Click("Canvas/Trade/btnReady");
        peer.WaitPush("trade.ready");
        peer.Request("trade.ready", new { trade_id });
        Assert.Equal("$trade_alreadyready", (string)peer.Request("trade.updateGold", new { trade_id, gold = 60 })["error"]);
        GameFixture.Wait(() => GameFixture.Find<Button>("Canvas/Trade/btnAgree").interactable);
        GameFixture.Click("Canvas/Trade/btnAgree");
        peer.WaitPush("trade.agreed");
        peer.Request("trade.agree", new { trade_id });
        JToken finish = peer.WaitPush("trade.finish");
        GameFixture.Wait(() => !TradeOpen());

        MyPlayer player = MyPlayer.Get();
        Assert.Null(player.items.Find(i => i.core.item_id == 101));
        Assert.Equal(7, player.items.Find(i => i.core.item_id == 112).core.qty);
        Assert.Equal(450, player.GetGold());
        Assert.Contains(finish["addedItems"], e => (int)e["item_id"] == 101);
        lock (GameServer.sync)
        {
            JObject other = AccountOf(peer.id).player;
            Assert.Equal(550, (int)other["core"]["currency_gold"]);
            Assert.Equal(3, (int)other["items"].First(i => (int)i["item_id"] == 112)["qty"]);
            Assert.Contains(other["items"], i => (int)i["item_id"] == 101);
            Assert.Equal(450, (int)AccountOf(me).core["currency_gold"]);
        }

        // invited by the other, who offers gold and then cancels
        peer.Request("trade.invite", new { player_id = me });
        Answer("$trade_invited", true);
        trade_id = (string)peer.WaitPush("trade.start")["id"];
        GameFixture.Wait(TradeOpen);
        peer.Request("trade.updateGold", new { trade_id, gold = 30 });
        peer.Request("trade.cancel", new { trade_id });
        GameFixture.Wait(() => !TradeOpen() && ModalController.Get().GetModal()?.GetDescription() == "$trade_cancelled");

        // the user cancels one from the trade window
        RightClickPlayer(peer, 2);
        peer.WaitPush("trade.invite");
        peer.Request("trade.inviteResponse", new { player_id = me, accept = true });
        GameFixture.Wait(TradeOpen);
        // the list is set up again for each trade: one drop asks for the amount once
        DragIntoTrade(112);
        GameFixture.Wait(() => ModalController.Get().GetModal() != null);
        GameFixture.RunFor(0.1f);
        ModalController.Get().GetModal().GetButtonOk().onClick.Invoke();
        Assert.Equal(7, (int)peer.WaitPush("trade.item")["amount"]);
        GameFixture.RunFor(0.5f);
        Assert.Null(ModalController.Get().GetModal());
        GameFixture.Click("Canvas/Trade/btnCancel");
        Answer("$trade_cancel", true);
        peer.WaitPush("trade.cancel");
        GameFixture.Wait(() => !TradeOpen());
        Assert.Equal(450, MyPlayer.Get().GetGold());
    }

    static string BattleOf(int id)
    {
        lock (GameServer.sync)
        {
            return BattleRoutes.Of(AccountOf(id))?.id;
        }
    }

    [Fact]
    public void DuelDeclinedThenAcceptedStartsABattle()
    {
        using Peer peer = Enter();
        int me = MyPlayer.ID();

        peer.Request("duel.invite", new { player_id = me });
        Answer("$duel_invited", false);
        peer.WaitPush("duel.declined");

        RightClickPlayer(peer, 3);
        peer.WaitPush("duel.invite");
        string battle_id = (string)peer.Request("duel.inviteResponse", new { player_id = me, accept = true })["battle_id"];
        Assert.NotNull(battle_id);
        GameFixture.Wait(() => BattleController.Get() != null);
        Assert.Equal(battle_id, BattleOf(me));
        Assert.Equal(battle_id, BattleOf(peer.id));

        // in the battle, the own party entry opens no map menu
        GameFixture.Wait(() => PartyFrame().Count == 2);
        PartyEntry mine = PartyFrame().First(e => e.transform.Find("txUsername").GetComponent<TextMeshProUGUI>().text != peer.name);
        mine.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
        GameFixture.RunFor(0.1f);
        Assert.Empty(RightClickMenuController.Get().GetComponentsInChildren<RightClickItem>());
    }

    static bool ArenaShows(string field, string text)
    {
        return GameFixture.Find<TMP_Text>("Canvas/PVPArena/" + field).text == Translator.Translate(text);
    }

    /// <summary>
    /// The time in the queue, on the bar's arena button.
    /// </summary>
    static bool QueueTimerShows()
    {
        return GameFixture.Find<Transform>("Canvas/PanelsBar/PVPArena/goLabel").gameObject.activeSelf;
    }

    [Fact]
    public void PvpArenaListsQueuesAndMatches()
    {
        using Peer peer = Enter();
        int me = MyPlayer.ID();

        // the arena lists the players of the rank, both of them among them
        GameFixture.Click("Canvas/PanelsBar/PVPArena");
        GameFixture.Wait(() => GameFixture.Find<PVPArenaController>("Canvas/PVPArena").GetComponentsInChildren<PVPArenaEntry>().Length >= 2);

        // joining, then leaving after the confirm; the other sees the count
        GameFixture.Click("Canvas/PVPArena/btnJoinLeaveQueue");
        Assert.Equal(1, (int)peer.WaitPush("pvp.queue")["qnow"]);
        GameFixture.Wait(() => ArenaShows("txtButton", "$pvp_on_queue ($pvp_click_to_leave)") && ArenaShows("txtPlayersNow", "$pvp_players_queued_right_now@1"));
        GameFixture.Wait(QueueTimerShows);
        GameFixture.Click("Canvas/PVPArena/btnJoinLeaveQueue");
        Answer("$are_you_sure", true);
        Assert.Equal(0, (int)peer.WaitPush("pvp.queue")["qnow"]);
        GameFixture.Wait(() => ArenaShows("txtButton", "$pvp_join_queue"));
        Assert.False(QueueTimerShows());

        // both queued: a match puts them in one battle
        GameFixture.Click("Canvas/PVPArena/btnJoinLeaveQueue");
        peer.WaitPush("pvp.queue");
        Assert.True((bool)peer.Request("pvp.joinQueue")["queued"]);
        string battle_id = (string)peer.WaitPush("pvp.match")["battle_id"];
        GameFixture.Wait(() => BattleController.Get() != null);
        Assert.Equal(battle_id, BattleOf(me));
        Assert.Equal(battle_id, BattleOf(peer.id));

        // the game's user places a unit and ends placement; the other leaves, and the win adds fame
        UnitPlacementController placement = GameFixture.Find<UnitPlacementController>("Canvas/Placement/UnitPlacement");
        GameFixture.Wait(() => placement.GetSelects().Count > 0);
        GameFixture.RunFor(0.3f);
        BattleTests.ClickChild(placement.GetSelects()[0], "btnFrame");
        MCell cell = GridController.Get().mcells.First(c => c.IsRangeType(MCell.RangeType.PLACEMENT));
        BattleTests.ClickCell(cell.cell.x, cell.cell.y);
        GameFixture.Wait(placement.AnyPlaced);
        GameFixture.Click("Canvas/Placement/EndPlacement");
        Answer("$end_placement", true);
        peer.Request("battle.leave");
        TMP_Text fame = GameFixture.Find<TMP_Text>("Canvas/Result/PVP/txtFameAdded");
        GameFixture.Wait(() => fame.text != "");
        Assert.Equal("+20 " + Translator.Translate("$pvp_fame"), fame.text);
    }
}
