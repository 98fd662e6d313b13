/*
 * Runs the splash and the Scenes/Login forms against the server: registering, logging in, failed
 * logins, the upgrade form for an account without an e-mail, and logout. Each test boots again
 * with StartGame, fills the fields through their components and clicks or presses keys. It then
 * checks the client (MyPlayer, Client flags, modals) and the server's list of online accounts,
 * read under GameServer.sync.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Register, log in and out from Scenes/Login, against the server stand-in.
/// </summary>
[Collection("Engine")]
public class LoginTests
{
    readonly GameFixture game;

    public LoginTests(GameFixture game)
    {
        this.game = game;
    }

    static void Type(string path, string text)
    {
        // Sets the text directly: no key events, so no per-key handlers run.
        GameFixture.Find<TMP_InputField>(path).text = text;
    }

    static bool IsOnline(string email)
    {
        // The online list is server state, so it is read under the server's lock.
        lock (GameServer.sync) {
            return GameServer.Online().Any(a => a.email == email);
        }
    }

    static Modal WaitAlert(string title)
    {
        // Waits for a modal whose title is this key, then returns it so the caller can check its
        // description or press OK.
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == title);
        return ModalController.Get().GetModal();
    }

    /// <summary>
    /// The player's map scene replaced Scenes/Login.
    /// </summary>
    static void WaitMap()
    {
        // Loaded means the player has arrived, not only that the splash has closed.
        GameFixture.Wait(() => SplashController.Get() == null && MyPlayer.Get().loaded);
        // Every account used here starts on map 4, and so does a newly registered one.
        Assert.Equal(4, MyPlayer.Get().core.current_map);
    }

    [Fact]
    public void RegisterNewAccount()
    {
        game.StartGame();
        GameFixture.Click("Canvas/Splash/btnRegister");
        GameFixture.RunFor(0.2f);
        // Maps 8 hex digits of a GUID to letters by c % 16. '0' (48) gives 'a', '9' (57) gives
        // 'j', and 'f' (102) gives 'g', so the tag holds only a–j. A fresh tag keeps the e-mail
        // unique on the shared server across runs within one process.
        string tag = new string(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('a' + c % 16)).ToArray());
        string email = tag + "@demo.example";
        Type("Canvas/Register/inputEmail", email);
        Type("Canvas/Register/inputEmailConfirmation", email);
        Type("Canvas/Register/inputPassword", "secret");
        Type("Canvas/Register/inputPasswordConfirmation", "secret");
        Type("Canvas/Register/inputCharname", "Newcomer " + tag);
        GameFixture.Click("Canvas/Register/btnSubmit");

        WaitMap();
        // A new account starts with four units.
        Assert.Equal(4, MyPlayer.Get().units.Count);
        Assert.True(IsOnline(email));
    }

    /// <summary>
    /// Tab moves to the form's next field, Enter in the last one submits.
    /// </summary>
    [Fact]
    public void FormsTabToTheNextFieldAndSubmitWithEnter()
    {
        game.StartGame();
        GameFixture.Click("Canvas/Splash/btnRegister");
        GameFixture.RunFor(0.2f);
        // Focus starts on the first field. Each Tab below must move it one field down the form.
        GameFixture.Find<TMP_InputField>("Canvas/Register/inputEmail").OnPointerClick(new PointerEventData(EventSystem.current));
        foreach (string next in new[] { "inputEmailConfirmation", "inputPassword", "inputPasswordConfirmation", "inputCharname" }) {
            GameFixture.Press(Key.Tab);
            Assert.True(GameFixture.Find<TMP_InputField>("Canvas/Register/" + next).isFocused, next);
        }

        // Booting again brings the splash back so the login form can be opened.
        game.StartGame();
        GameFixture.Click("Canvas/Splash/btnLogin");
        GameFixture.RunFor(0.2f);
        TMP_InputField email = GameFixture.Find<TMP_InputField>("Canvas/Login/inputEmail");
        TMP_InputField password = GameFixture.Find<TMP_InputField>("Canvas/Login/inputPassword");
        email.OnPointerClick(new PointerEventData(EventSystem.current));
        email.text = "player@demo.example";
        GameFixture.Press(Key.Tab);
        Assert.True(password.isFocused);
        password.text = "player123";
        // Enter in the last field submits the form, so the map must load without a click.
        GameFixture.Press(Key.Enter);
        WaitMap();
    }

    [Fact]
    public void DevButtonsShowOnALocalBuild()
    {
        game.StartGame();
        Assert.True(GameFixture.Find<Transform>("Canvas/Splash/goDevButtons").gameObject.activeSelf);
        // The label reads "Local", matching the connect_local flag the fixture sets on every boot.
        Assert.Equal("Local", GameFixture.Find<TextMeshProUGUI>("Canvas/Splash/goDevButtons/txtServer").text);
    }

    [Fact]
    public void LogInLandsOnTheMap()
    {
        game.StartGame();
        GameFixture.SubmitLogin("player@demo.example", "player123");
        WaitMap();
        Assert.Equal("Tester", MyPlayer.Get().core.charname);
        // An ordinary account does not get god mode.
        Assert.False(Client.godmode);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        game.StartGame();
        GameFixture.SubmitLogin("gm@demo.example", "wrong");
        Modal alert = WaitAlert("$login_failed");
        // A wrong password is reported under a general title, with the reason in the description.
        Assert.Equal("$auth_bad_data", alert.GetDescription());
        Assert.NotNull(SplashController.Get());
    }

    [Fact]
    public void LegacyAccountGetsTheUpgradeForm()
    {
        game.StartGame();
        // This login is a plain name rather than an e-mail.
        GameFixture.SubmitLogin("Oldtimer", "legacy123");
        Modal alert = WaitAlert("$login_failed");
        Assert.Equal("$auth_need_email", alert.GetDescription());
        GameFixture.RunFor(0.2f);
        // OK on the alert opens the upgrade form instead of the login form.
        alert.GetButtonOk().onClick.Invoke();

        GameFixture.Wait(() => SplashController.GetUpgrade() != null);
        // The form is filled in from the failed login: the name goes into charname and the
        // password is carried over.
        GameFixture.Wait(() => GameFixture.Find<TMP_InputField>("Canvas/Register/inputCharname").text == "Oldtimer");
        Assert.Equal("legacy123", GameFixture.Find<TMP_InputField>("Canvas/Register/inputPassword").text);
    }

    [Fact]
    public void GmAccountGetsGodMode()
    {
        // Client.godmode is static and lives across tests, so it is reset before checking that
        // this login sets it.
        Client.godmode = false;
        game.StartGame();
        GameFixture.SubmitLogin("gm@demo.example", "gm123");
        WaitMap();
        Assert.True(Client.godmode);
    }

    [Fact]
    public void LogoutReturnsToLogin()
    {
        game.StartGame();
        GameFixture.SubmitLogin("player@demo.example", "player123");
        WaitMap();
        // the player stands on the map
        GameFixture.Wait(() => MyPlayer.Get().sprCtrl != null);

        // Logs out by calling the client directly. The server must then drop the account from its
        // online list.
        Client.Get().ExecLogout();
        GameFixture.Wait(() => SplashController.Get() != null);
        GameFixture.Wait(() => !IsOnline("player@demo.example"));
    }
}
