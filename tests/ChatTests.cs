/*
 * Drives the client through its chat and checks what shows and what the server changes. Each test
 * logs in with EnterMap, which boots the engine, submits the login form and waits until the splash
 * is gone and the Map input actions are enabled. Say focuses the chat field, types a line and
 * sends it with Enter. Lines and NewItemLines read back the chat list. Other connections are
 * OtherPlayer sockets that log in when they are built. Every test in the "Engine" collection
 * shares one server, so accounts keep gold, items and cards between tests, and the tests read
 * those values before they act.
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
/// The map's chat: lines typed and received, GM commands typed in it, broadcasts, and a second
/// login of the same account.
/// </summary>
[Collection("Engine")]
public class ChatTests
{
    /// <summary>
    /// The collection's shared fixture; only its port is used here, to point OtherPlayer sockets at
    /// the same server.
    /// </summary>
    readonly GameFixture game;

    public ChatTests(GameFixture game)
    {
        this.game = game;
    }

    /// <summary>
    /// Another player: a plain socket speaking the protocol.
    /// </summary>
    sealed class OtherPlayer : RemotePlayer
    {
        public OtherPlayer(int port, string usermail, string password) : base(port)
        {
            // A refused login fails the test here instead of at a later request made on an
            // unauthenticated socket.
            Assert.True((bool)Request("auth.login", new { usermail, password })["status"]);
        }
    }

    void EnterMap(string usermail, string password)
    {
        game.StartGame();
        GameFixture.SubmitLogin(usermail, password);
        // Enabled Map actions mark the point where the map accepts the player's keys. The wait
        // allows 15 s instead of the default 10 because it covers connecting, loading data and the
        // scene change.
        GameFixture.Wait(() => SplashController.Get() == null && Controls.Get()?.actionsInput.Map.enabled == true, 15);
    }

    /// <summary>
    /// A click in the chat's field, the line typed, Enter sends it.
    /// </summary>
    static void Say(string text)
    {
        TMP_InputField input = GameFixture.Find<TMP_InputField>("Canvas/Chat/inputMessage");
        // A click focuses the field. The next assertion checks that the click took before any text
        // is set.
        input.OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.True(input.isFocused);
        input.text = text;
        // Enter both sends the line and takes focus off the field, which the next line asserts.
        GameFixture.Press(Key.Enter);
        Assert.False(input.isFocused);
    }

    static List<string> Lines()
    {
        // Passing true also counts inactive entries, so lines outside the visible list still
        // match.
        return GameFixture.Find<Transform>("Canvas/Chat/goContent").GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text).ToList();
    }

    static int NewItemLines()
    {
        // Counts item-gain entries by component rather than by text, so a gain shows up even when
        // its text is not known.
        return GameFixture.Find<Transform>("Canvas/Chat/goContent").GetComponentsInChildren<ChatNewItem>(true).Length;
    }

    [Fact]
    public void SentLineComesBackAndAnotherPlayersArrives()
    {
        EnterMap("player@demo.example", "player123");
        Say("hello there");
        // The bracket holds the channel. The same format appears below, where the line sent on
        // channel "2" shows as "[2]".
        GameFixture.Wait(() => Lines().Contains("[1] Tester: hello there"));
        // the map keys work again once the line is sent
        Assert.True(Controls.Get().actionsInput.Map.enabled);

        // Disposing closes the second socket once its line has been seen.
        using (var other = new OtherPlayer(game.port, "gm@demo.example", "gm123"))
        {
            Assert.True((bool)other.Request("chat.send", new { channel = "2", message = "hi from afar" })["status"]);
            GameFixture.Wait(() => Lines().Contains("[2] Gamemaster: hi from afar"));
        }
    }

    [Fact]
    public void GmCommandsChangeGoldItemsCardsAndLevel()
    {
        EnterMap("gm@demo.example", "gm123");
        MyPlayer me = MyPlayer.Get();
        // Read before the command because the shared server may already have changed this
        // account's gold in an earlier test.
        int gold = me.core.currency_gold;
        int newItems = NewItemLines();
        Say("/gold 250");
        GameFixture.Wait(() => me.core.currency_gold == gold + 250);
        // Exactly one item-gain line is added for the gold.
        Assert.Equal(newItems + 1, NewItemLines());

        // ?? 0 covers an account that has no row for item 130 yet.
        int moonleaf = me.GetItemByItemId(130)?.core.qty ?? 0;
        Say("/item 130 4");
        GameFixture.Wait(() => me.GetItemByItemId(130)?.core.qty == moonleaf + 4);

        // Cards are looked up by card id and rank. /card adds at rank 1.
        int wolfCards = me.GetPCardByCardIdRank(20, 1)?.core.qty ?? 0;
        Say("/card 20 2");
        GameFixture.Wait(() => me.GetPCardByCardIdRank(20, 1)?.core.qty == wolfCards + 2);

        Say("/allcards 1");
        // Every card in the loaded tables must exist at rank 1 afterwards.
        GameFixture.Wait(() => Client.DB.card.All(c => me.GetPCardByCardIdRank(c.id, 1) != null));

        // a new level reloads the player: back to the login, then in again
        Say("/level 5");
        // The level command sends the client back to the splash, so the next step logs in again.
        GameFixture.Wait(() => SplashController.Get() != null);
        EnterMap("gm@demo.example", "gm123");
        Assert.All(MyPlayer.Get().units, u => Assert.Equal(5, u.core.level));
    }

    [Fact]
    public void NormalAccountCannotRunGmCommands()
    {
        EnterMap("player@demo.example", "player123");
        int gold = MyPlayer.Get().core.currency_gold;
        Say("/gold 100");
        // The client refuses the command itself and shows the translated message as a chat line.
        GameFixture.Wait(() => Lines().Contains(Translator.Translate("$cant_run_gm_command")));
        // A short run gives a wrongly accepted command time to reach the server before the gold is
        // compared.
        GameFixture.RunFor(0.3f);
        Assert.Equal(gold, MyPlayer.Get().core.currency_gold);

        // a command without the client's check is refused by the server
        Say("/battle");
        GameFixture.RunFor(0.5f);
        // The server's account list is read under its lock, as elsewhere in these tests.
        lock (GameServer.sync)
        {
            Assert.Null(BattleRoutes.Of(GameServer.accounts.First(a => a.email == "player@demo.example")));
        }
        // The client stays on the map because no battle was started.
        Assert.NotNull(MapController.Get());
    }

    static bool Shows(string path)
    {
        // activeSelf reads only the object's own flag, so a hidden parent does not change the
        // result.
        return GameFixture.Find<Transform>("Canvas/Broadcast/" + path).gameObject.activeSelf;
    }

    static void ClickBroadcast(string button)
    {
        // The broadcast buttons use ClickPointer, so the click is raised on that component and not
        // through a Button.
        GameFixture.Find<ClickPointer>("Canvas/Broadcast/" + button).OnPointerClick(new PointerEventData(EventSystem.current));
    }

    [Fact]
    public void OperatorsBroadcastShowsAndCloses()
    {
        EnterMap("player@demo.example", "player123");
        Assert.False(Shows("goFrame") || Shows("goBtnClose") || Shows("goBtnInfo"));
        // ServerConsole returns its reply text, and the test compares that text directly.
        Assert.Equal("Broadcast sent", ServerConsole.Run("broadcast Server restarts in 5 minutes"));
        GameFixture.Wait(() => GameFixture.Find<TextMeshProUGUI>("Canvas/Broadcast/goFrame/txtMessage").text == "Server restarts in 5 minutes" && Shows("goFrame"));
        ClickBroadcast("goBtnClose");
        GameFixture.Wait(() => !Shows("goFrame") && !Shows("goBtnClose"));
        // With no alert set, closing the broadcast does not bring up the info button.
        Assert.False(Shows("goBtnInfo"));
        // "broadcast" with no message returns the usage text.
        Assert.Equal(ServerConsole.Usage, ServerConsole.Run("broadcast"));
    }

    [Fact]
    public void AlertWaitsBehindTheBroadcast()
    {
        EnterMap("player@demo.example", "player123");
        TextMeshProUGUI txtMessage = GameFixture.Find<TextMeshProUGUI>("Canvas/Broadcast/goFrame/txtMessage");
        ServerConsole.Run("broadcast Maintenance at noon");
        GameFixture.Wait(() => txtMessage.text == "Maintenance at noon");
        // An alert set while a broadcast is open must not replace the text being shown.
        Assert.Equal("Alert set", ServerConsole.Run("alert Dragons sighted"));
        GameFixture.Wait(() => MyPlayer.Get().world.alert == "Dragons sighted");
        Assert.Equal("Maintenance at noon", txtMessage.text);

        // closed, the broadcast leaves the alert behind the info button
        ClickBroadcast("goBtnClose");
        GameFixture.Wait(() => Shows("goBtnInfo"));
        ClickBroadcast("goBtnInfo");
        // The info button puts the alert text in the same frame and sets it at once, so no wait is
        // needed.
        Assert.Equal("Dragons sighted", txtMessage.text);

        // a player who logs in while it stands sees it
        EnterMap("player@demo.example", "player123");
        GameFixture.Wait(() => GameFixture.Find<TextMeshProUGUI>("Canvas/Broadcast/goFrame/txtMessage").text == "Dragons sighted" && Shows("goFrame"));

        // Clears the alert on the shared server and waits until the client sees it gone.
        Assert.Equal("Alert cleared", ServerConsole.Run("alert"));
        GameFixture.Wait(() => MyPlayer.Get().world.alert == null);
    }

    [Fact]
    public void SecondLoginSendsTheFirstBackToLogin()
    {
        EnterMap("player@demo.example", "player123");
        using (new OtherPlayer(game.port, "player@demo.example", "player123"))
        {
            // A second login with the same account shows this modal on the first client. The
            // description is compared as its untranslated key.
            GameFixture.Wait(() => ModalController.Get().GetModal()?.GetDescription() == "$logged_from_somewhere_else");
            GameFixture.RunFor(0.1f);
            // Confirming the modal returns the first client to the splash.
            ModalController.Get().GetModal().GetButtonOk().onClick.Invoke();
            GameFixture.Wait(() => SplashController.Get() != null);
        }
    }
}
