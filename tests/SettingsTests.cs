/*
 * Most of these xUnit tests drive the running game through its UI: they add a fresh account to the
 * in-process GameServer under GameServer.sync, log in through the login form with LogIn, and wait
 * for the map. They then click through the settings window, the cash shop or the tutorial panels,
 * and check both the client objects and the server's copy of the account. Clicks go through
 * ClickPointer or a Button's onClick, and each is followed by a short RunFor so the frame loop can
 * react before anything is asserted. Modal flows use WaitModal and Confirm, which wait for a modal
 * by its title key. Local settings live in GameData under DataPrefix keys, so tests that change
 * them reset them or put the saved values back at their end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The settings window and its sections, the account, tutorials, error reports, the cosmetic shop,
/// and the engine test scenes.
/// </summary>
[Collection("Engine")]
public class SettingsTests
{
    /// <summary>
    /// The fixture is shared by every test in the "Engine" collection. xUnit runs the tests of one
    /// collection one after another, so the game, GameServer and GameData statics these tests touch
    /// are never used by two of them at once.
    /// </summary>
    readonly GameFixture game;

    public SettingsTests(GameFixture game)
    {
        this.game = game;
    }

    #region helpers

    /// <summary>
    /// A fresh player (the new player's kit, changed by setup on the server), logged in through the
    /// login form, on its map.
    /// </summary>
    Account LogIn(Action<Account> setup = null, int? wasdMode = 1)
    {
        // The account tag is eight lowercase letters taken from a new GUID's hex digits, each
        // mapped to 'a' + (char code % 16). For example, '0' (48) gives 'a', '9' (57) gives 'j'
        // and 'f' (102) gives 'g'. Email and character name therefore differ between runs and
        // contain no digits.
        string tag = new string(Guid.NewGuid().ToString("N").Take(8).Select(c => (char)('a' + c % 16)).ToArray());
        Account a;
        // The account is built and registered while holding the server lock, so the server never
        // sees it half set up. The optional setup callback runs before Add, so its changes are
        // already in place at the first login.
        lock (GameServer.sync) {
            a = new Account { id = GameServer.NextId(), email = tag + "@settings.example", password = "secret" };
            a.player = Account.NewPlayer(a.id, "Setter " + tag, new JObject { ["body"] = 1, ["hair_style"] = 1, ["hair_color"] = 60, ["hair_shade"] = 1 });
            setup?.Invoke(a);
            GameServer.accounts.Add(a);
        }
        // Passing null keeps whatever wasd_mode is already stored. The restart test needs this,
        // because it must read back the value it saved before the restart.
        if (wasdMode != null) {
            GameData.SetInt(DataPrefix.SETTINGS, "wasd_mode", wasdMode.Value);
        }
        // StartGame comes before SubmitLogin, so the login form exists when the credentials are
        // typed.
        game.StartGame();
        GameFixture.SubmitLogin(a.email, "secret");
        WaitMap();
        return a;
    }

    /// <summary>
    /// On the map, once its keys work (or a tutorial has them).
    /// </summary>
    static void WaitMap()
    {
        // The map counts as ready only once the splash is gone, the map controller exists and the
        // player is loaded. On top of that, either the map input actions must be enabled or a
        // tutorial must be open, since a tutorial holds the keys. The 20 is passed to Wait as its
        // limit.
        GameFixture.Wait(() => SplashController.Get() == null && MapController.Get() != null && MyPlayer.Get().loaded
            && (Controls.Get()?.actionsInput.Map.enabled == true || CanvasController.Tutorial().visible), 20);
        // A short extra run lets the frame that met the condition finish before the caller acts.
        GameFixture.RunFor(0.1f);
    }

    static void ClickPointer(Component c)
    {
        // A synthetic left-click is sent straight to the ClickPointer handler. The handler is
        // searched for among inactive children too, and the event has no EventSystem behind it.
        c.GetComponentInChildren<ClickPointer>(true).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        GameFixture.RunFor(0.1f);
    }

    static void ClickButton(Component c)
    {
        // Invoking onClick directly runs the listeners without going through Unity's pointer path,
        // so the button's interactable flag is not checked here.
        c.GetComponent<Button>().onClick.Invoke();
        GameFixture.RunFor(0.1f);
    }

    static Modal WaitModal(string title)
    {
        // The wait ends when the current modal's title equals the given key. GetModal may be null
        // before that, which the null-conditional covers. The modal returned is the one current
        // after a further 0.05 run.
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == title);
        GameFixture.RunFor(0.05f);
        return ModalController.Get().GetModal();
    }

    static void Confirm(string title)
    {
        // Confirm presses OK on the modal with the given title and then lets the game run long
        // enough to react.
        WaitModal(title).GetButtonOk().onClick.Invoke();
        GameFixture.RunFor(0.1f);
    }

    static SettingsController Settings => CanvasController.Settings();

    /// <summary>
    /// Every settings page is looked up by its path under the window's goContents object.
    /// </summary>
    static T Page<T>(string path) => GameFixture.Find<T>("Canvas/Settings/goContents/" + path);

    static void OpenSection(string name)
    {
        ClickPointer(GameFixture.Find<SettingsSection>("Canvas/Settings/goSections/" + name));
    }

    /// <summary>
    /// The order of these keys matters: the file check in SettingsApplyAndOutliveARestart compares
    /// its expected numbers against them position by position.
    /// </summary>
    static readonly string[] settingKeys = {
        "audio_master_enabled", "audio_music_volume", "graphics_vsync", "graphics_fps_limit", "graphics_fsp_limit",
        "graphics_display_mode", "graphics_display_size", "wasd_mode", "interface_size", "show_monster_names",
    };

    /// <summary>
    /// Back to the defaults, on disk too.
    /// </summary>
    static void ResetSettings()
    {
        // Each key is deleted, and SaveData then writes the settings file, so the defaults hold
        // both in memory and on disk.
        foreach (string key in settingKeys) {
            GameData.DeleteKey(DataPrefix.SETTINGS, key);
        }
        GameData.SaveData(DataPrefix.SETTINGS);
    }

    /// <summary>
    /// What a restart of the program forgets: the local data kept in memory (its files stay).
    /// </summary>
    static void ForgetLocalData()
    {
        // The private static "data" field of GameData is read by reflection and treated as an
        // IDictionary. Clearing it empties the in-memory store while the saved files stay, so the
        // next read has to come from disk.
        var data = (System.Collections.IDictionary)typeof(GameData).GetField("data", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        data.Clear();
    }

    /// <summary>
    /// The settings window, opened with Esc; a first-time tutorial on it is closed.
    /// </summary>
    static void OpenSettings()
    {
        // Esc opens the window. If a first-time tutorial shows on it, that tutorial is closed so
        // it does not cover the pages.
        GameFixture.Press(Key.Escape);
        GameFixture.Wait(() => Settings.gameObject.activeSelf);
        GameFixture.RunFor(0.3f);
        if (CanvasController.Tutorial().visible) {
            CanvasController.Tutorial().TryClosingCurrentTutorial();
        }
    }

    #endregion

    #region window

    /// <summary>
    /// Esc opens the window (the first time with its tutorial, which closes on a click and stays
    /// done), the bar button opens it again, and each section shows its page.
    /// </summary>
    [Fact]
    public void SettingsOpenByEscAndButtonWithEachSection()
    {
        // Deleting the stored "done" value makes the intro tutorial appear again on this first
        // Esc.
        GameData.DeleteKey(DataPrefix.TUTORIAL, "settings_intro");
        LogIn();
        GameFixture.Press(Key.Escape);
        GameFixture.Wait(() => Settings.gameObject.activeSelf);
        GameFixture.Wait(() => CanvasController.Tutorial().IsVisible("settings_intro"));
        TutorialStep intro = CanvasController.Tutorial().txStep;
        GameFixture.Wait(() => intro.gameObject.activeSelf);
        // The tutorial is dismissed through its first button whose name starts with
        // "TutorialFakeButton". After that the tutorial must be hidden and the done value stored.
        ClickButton(intro.GetComponentsInChildren<Button>().First(b => b.name.StartsWith("TutorialFakeButton")));
        Assert.False(CanvasController.Tutorial().visible);
        Assert.Equal("0.0.0", GameData.GetString(DataPrefix.TUTORIAL, "settings_intro"));
        Assert.True(Page<GeneralContent>("General").gameObject.activeSelf);

        // The sections are opened in turn, ending with General again. GetComponentsInChildren
        // skips inactive objects, so Assert.Single proves that exactly one content page is active
        // after each switch.
        foreach (string section in new[] { "Audio", "Graphics", "Controls", "Social", "Account", "Purchases", "Instances", "Interface", "General" }) {
            OpenSection(section);
            Assert.True(Page<SettingsContent>(section).gameObject.activeSelf, section);
            Assert.Single(Settings.GetComponentsInChildren<SettingsContent>());
        }
        // After the back button has closed the window, it is opened again from the panels bar. The
        // intro must not come back, because its done value is already stored.
        ClickButton(GameFixture.Find<Transform>("Canvas/Settings/btnBack"));
        GameFixture.Wait(() => !Settings.gameObject.activeSelf);

        GameFixture.Click("Canvas/PanelsBar/Settings");
        GameFixture.Wait(() => Settings.gameObject.activeSelf);
        GameFixture.RunFor(0.2f);
        Assert.False(CanvasController.Tutorial().visible);
    }

    #endregion

    #region sections

    /// <summary>
    /// Checked reads a toggle's state from whether its "goCheckCheck" child is active.
    /// </summary>
    static bool Checked(string toggle) => Page<Transform>(toggle + "/goCheckCheck").gameObject.activeSelf;

    /// <summary>
    /// Selected reads a radio's state the same way, from its "goCheckRadio" child.
    /// </summary>
    static bool Selected(string radio) => Page<Transform>(radio + "/goCheckRadio").gameObject.activeSelf;

    /// <summary>
    /// Audio, graphics, controls and interface settings take effect at once, go to the settings
    /// file, and after a restart are back in the window and applied.
    /// </summary>
    [Fact]
    public void SettingsApplyAndOutliveARestart()
    {
        // The test starts from the default settings, so each click below flips a value from its
        // default.
        ResetSettings();
        LogIn();
        OpenSettings();
        OpenSection("Audio");
        AudioSource music = GameFixture.Find<AudioSource>("SingletonCore/audioMusic");
        // a fade of the music ends on the volume the settings give
        Page<Slider>("Audio/Music/slider").value = 40;
        // The slider's 40 is read as 0.4, so the wait accepts a music volume within 0.001 of 0.3 ×
        // 0.4 = 0.12.
        GameFixture.Wait(() => Math.Abs(music.volume - 0.3f * 0.4f) < 0.001f);
        // Turning the master channel off must disable it at once and bring the music volume down
        // to 0.
        ClickPointer(Page<ToggleButton>("Audio/Master/toggle"));
        Assert.False(AudioController.Get().IsEnabled(AudioChannel.MASTER));
        GameFixture.Wait(() => music.volume == 0);

        OpenSection("Graphics");
        // Both toggles are clicked first, and the FPS cap slider is then set to 90. The checks
        // confirm the engine now has vSyncCount 0 and a target frame rate of 90, and that the
        // label shows "90 fps".
        ClickPointer(Page<ToggleButton>("Graphics/VSync"));
        ClickPointer(Page<ToggleButton>("Graphics/FPSLimit"));
        Page<Slider>("Graphics/FPSCap/slider").value = 90;
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(90, Application.targetFrameRate);
        Assert.Equal("90 fps", Page<TextMeshProUGUI>("Graphics/FPSCap/txtValue").text);
        ClickPointer(Page<RadioButtonPart>("Graphics/WindowMode/Windowed"));
        ClickPointer(Page<RadioButtonPart>("Graphics/WindowSize/W1280"));
        // The window mode and size radios must change the real screen mode and size, and the size
        // must be exactly 1280 × 720.
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal((1280, 720), (Screen.width, Screen.height));

        OpenSection("Controls");
        ClickPointer(Page<RadioButtonPart>("Controls/WasdMode/TopRight"));
        // With the TopRight choice, W must now map to the top-right direction.
        Assert.Equal(KeyDir.TOP_RIGHT, MyPlayer.Get().GetKeyDirByLetter("W"));

        OpenSection("Interface");
        CanvasScaler scaler = CanvasController.Get().GetComponent<CanvasScaler>();
        // The scale factor is taken before the change, because the slider multiplies the current
        // factor: 120 gives scale × 1.2. The comparison is made to 3 decimal places.
        float scale = scaler.scaleFactor;
        Page<Slider>("Interface/sliderInterfaceSize").value = 120;
        Assert.Equal("120%", Page<TextMeshProUGUI>("Interface/txtInterfaceSize").text);
        Assert.Equal(scale * 1.2f, scaler.scaleFactor, 3);
        ClickPointer(Page<ToggleButton>("Interface/tgMonstersName"));
        Assert.False(SettingsController.GetSetting(BooleanSetting.SHOW_MONSTER_NAMES));

        // The settings file on disk is read from gamedata/settings.json under the working
        // directory.
        JObject file = JObject.Parse(File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "gamedata", "settings.json")));
        // The expected values line up with settingKeys in order. For example, 40 goes with
        // audio_music_volume, 1280 with graphics_display_size, 2 with wasd_mode and 120 with
        // interface_size.
        Assert.Equal(new[] { 0, 40, 0, 1, 90, 0, 1280, 2, 120, 0 }, settingKeys.Select(key => (int)file[key]));

        // The in-memory data is wiped to act like a program restart, and the login is then done
        // without setting wasd_mode. Everything checked below therefore has to come back from the
        // settings file.
        ForgetLocalData();
        LogIn(wasdMode: null);
        OpenSettings();
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(90, Application.targetFrameRate);
        Assert.Equal(KeyDir.TOP_RIGHT, MyPlayer.Get().GetKeyDirByLetter("W"));
        OpenSection("Audio");
        Assert.False(Checked("Audio/Master/toggle"));
        Assert.Equal(40, Page<Slider>("Audio/Music/slider").value);
        OpenSection("Graphics");
        Assert.False(Checked("Graphics/VSync"));
        Assert.True(Selected("Graphics/WindowMode/Windowed") && Selected("Graphics/WindowSize/W1280"));
        OpenSection("Controls");
        Assert.True(Selected("Controls/WasdMode/TopRight"));
        OpenSection("Interface");
        Assert.Equal(120, Page<Slider>("Interface/sliderInterfaceSize").value);
        Assert.False(Checked("Interface/tgMonstersName"));
        // The defaults are put back so later tests do not start with these settings.
        ResetSettings();
    }

    #endregion

    #region account

    /// <summary>
    /// TypeAccount fills the current, new and confirmation fields, then presses the update button.
    /// </summary>
    static void TypeAccount(string old, string password, string confirmation)
    {
        Page<TMP_InputField>("Account/inputPassword").text = old;
        Page<TMP_InputField>("Account/inputNewPassword").text = password;
        Page<TMP_InputField>("Account/inputConfirmation").text = confirmation;
        ClickButton(Page<Transform>("Account/btnUpdateAccount"));
    }

    /// <summary>
    /// The stored password is read under the server lock, the same lock the tests hold whenever
    /// they touch an account.
    /// </summary>
    static string Password(Account a)
    {
        lock (GameServer.sync) {
            return a.password;
        }
    }

    /// <summary>
    /// An empty current password or a confirmation that differs is not sent; a wrong current
    /// password is refused by the server; the new one is what logs in next.
    /// </summary>
    [Fact]
    public void PasswordChange()
    {
        Account a = LogIn();
        OpenSettings();
        OpenSection("Account");
        // Two attempts that must not reach the server: a whitespace-only current password, and a
        // confirmation that differs. No modal may appear, and the stored password must stay
        // "secret".
        TypeAccount(" ", "better", "better");
        TypeAccount("secret", "better", "bettor");
        GameFixture.RunFor(0.3f);
        Assert.Null(ModalController.Get().GetModal());
        Assert.Equal("secret", Password(a));

        // A wrong current password gets a failure modal with the "$wrong_password" description,
        // and the password stays unchanged.
        TypeAccount("guess", "better", "better");
        Assert.Equal("$wrong_password", WaitModal("$failed_to_change_password").GetDescription());
        // This closes the failure modal before the next attempt.
        ModalController.Get().GetModal().GetButtonOk().onClick.Invoke();
        Assert.Equal("secret", Password(a));

        TypeAccount("secret", "better", "better");
        // Once the change is confirmed, the server holds the new password and the current-password
        // field is emptied.
        Confirm("$changing_password");
        Assert.Equal("better", Password(a));
        Assert.Equal("", Page<TMP_InputField>("Account/inputPassword").text);

        // Logging out and back in with the new password proves that the new password is what the
        // server now accepts.
        Client.Get().ExecLogout();
        GameFixture.Wait(() => SplashController.Get() != null);
        GameFixture.RunFor(0.5f);
        GameFixture.SubmitLogin(a.email, "better");
        WaitMap();
    }

    /// <summary>
    /// The account page focuses its password field, which takes the keys for typing; a click
    /// elsewhere deselects it, and Esc and WASD work again.
    /// </summary>
    [Fact]
    public void AClickBesideTheFocusedFieldGivesTheKeysBack()
    {
        LogIn();
        OpenSettings();
        OpenSection("Account");
        // Opening the account page puts focus on the password field, which switches the controls
        // into CHAT mode so typed keys go to the field.
        Assert.True(Page<TMP_InputField>("Account/inputPassword").isFocused);
        Assert.Equal(ControlsMode.CHAT, Controls.Get().GetLastMode());

        // A raw mouse press and release, not aimed at any component, must take the focus away from
        // the field.
        Mouse.current.leftButton.Press();
        GameFixture.RunFor(0.1f);
        Mouse.current.leftButton.Release();
        Assert.False(Page<TMP_InputField>("Account/inputPassword").isFocused);
        // With the focus gone, Esc closes the window and D moves the player. The player's cell is
        // recorded first so that the move can be seen.
        GameFixture.Press(Key.Escape);
        Assert.False(Settings.gameObject.activeSelf);
        Vector3Int cell = MyPlayer.Get().sprCtrl.cell;
        GameFixture.Press(Key.D);
        GameFixture.Wait(() => MyPlayer.Get().sprCtrl.cell != cell);
    }

    /// <summary>
    /// Online reports whether the server holds a session for the account, read under the server
    /// lock.
    /// </summary>
    static bool Online(Account a)
    {
        lock (GameServer.sync) {
            return a.session != null;
        }
    }

    /// <summary>
    /// Logout asks first and turns auto-login off; reconnect goes back at once, keeping auto-login
    /// for the login screen; quit asks first and saves.
    /// </summary>
    [Fact]
    public void LogoutReconnectAndQuit()
    {
        Account a = LogIn();
        OpenSettings();
        OpenSection("Logout");
        // The logout section asks for confirmation first. After the confirmation the client is
        // back on the splash, the server has dropped the session, and the auto-login flag is off.
        Confirm("$settings_logout");
        GameFixture.Wait(() => SplashController.Get() != null && !Online(a));
        Assert.False(GameData.GetBool(DataPrefix.CONNECTION, "auto"));

        GameFixture.RunFor(0.5f);
        GameFixture.SubmitLogin(a.email, "secret");
        WaitMap();
        // A manual login turns auto-login on again.
        Assert.True(GameData.GetBool(DataPrefix.CONNECTION, "auto"));
        OpenSettings();
        OpenSection("Reconnect");
        // Reconnect opens no confirmation modal; the client goes straight to the splash with
        // auto-login still on.
        Assert.Null(ModalController.Get().GetModal());
        GameFixture.Wait(() => SplashController.Get() != null);
        Assert.True(GameData.GetBool(DataPrefix.CONNECTION, "auto"));
        // outside the editor no password is kept, so the auto-login stops at the filled-in email
        GameFixture.Wait(() => !GameData.GetBool(DataPrefix.CONNECTION, "auto"));
        Assert.Equal(a.email, GameFixture.Find<TMP_InputField>("Canvas/Login/inputEmail").text);

        GameFixture.RunFor(0.5f);
        GameFixture.SubmitLogin(a.email, "secret");
        WaitMap();
        OpenSettings();
        OpenSection("Quit");
        // The private static "quit" flag of EngineRunner is read by reflection, before and after
        // the confirmation, to see that quitting was requested.
        FieldInfo quit = typeof(EngineRunner).GetField("quit", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.False((bool)quit.GetValue(null));
        Confirm("$settings_quit");
        Assert.True((bool)quit.GetValue(null));
    }

    /// <summary>
    /// InstanceRows lists only the active rows in the instances table.
    /// </summary>
    static InstanceEntry[] InstanceRows() => Page<Transform>("Instances/goTable").GetComponentsInChildren<InstanceEntry>();

    /// <summary>
    /// The page lists the player's dungeon instances; a reset keeps, with a warning, the ones
    /// someone still stands in, and clears the others.
    /// </summary>
    [Fact]
    public void InstancesListedAndReset()
    {
        // The player starts on map 21 and is listed in the instance's playersIds. The instance
        // expires three hours from now and shows its progress as qty_done/qty_all, here "1/3".
        Account a = LogIn(acc => {
            acc.core["current_map"] = 21;
            acc.core["current_cell"] = new JObject { ["x"] = 6, ["y"] = 1, ["z"] = 0 };
            ((JArray)acc.player["instances"]).Add(new JObject {
                ["core"] = new JObject { ["id"] = GameServer.NextId(), ["dungeon_id"] = 1, ["expires_at"] = DateTime.UtcNow.AddHours(3) },
                ["owner"] = new JObject { ["id"] = acc.id, ["charname"] = acc.core["charname"] },
                ["qty_done"] = 1, ["qty_all"] = 3, ["playersIds"] = new JArray(acc.id),
            });
        });
        OpenSettings();
        OpenSection("Instances");
        InstanceEntry row = Assert.Single(InstanceRows());
        Assert.Contains("Goblin Den", row.transform.Find("txtDungeon").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("1/3", row.transform.Find("txtProgress").GetComponent<TextMeshProUGUI>().text);

        // While the player is still inside, the reset fails with the "$instance_players_inside"
        // description and the row stays.
        ClickButton(Page<Transform>("Instances/btnResetInstances"));
        Confirm("$reset_instances_label");
        Assert.Equal("$instance_players_inside", WaitModal("$reset_instances_failed").GetDescription());
        ModalController.Get().GetModal().GetButtonOk().onClick.Invoke();
        Assert.Single(InstanceRows());

        // out of the dungeon
        Client.Get().ExecLogout();
        GameFixture.Wait(() => SplashController.Get() != null && !Online(a));
        // The account is moved to map 4 on the server while it is logged out, so the next login
        // puts the player outside the dungeon.
        lock (GameServer.sync) {
            a.core["current_map"] = 4;
            a.core["current_cell"] = new JObject { ["x"] = 6, ["y"] = 6, ["z"] = 0 };
        }
        GameFixture.RunFor(0.5f);
        GameFixture.SubmitLogin(a.email, "secret");
        WaitMap();
        OpenSettings();
        OpenSection("Instances");
        Assert.Single(InstanceRows());
        ClickButton(Page<Transform>("Instances/btnResetInstances"));
        Confirm("$reset_instances_label");
        // Now the reset clears the row on the client and on the server, and the reset button
        // becomes non-interactable once no instance is left.
        GameFixture.Wait(() => InstanceRows().Length == 0);
        Assert.Empty(MyPlayer.Get().instances);
        Assert.False(Page<Button>("Instances/btnResetInstances").interactable);
        lock (GameServer.sync) {
            Assert.Empty(a.player["instances"]);
        }
    }

    #endregion

    #region general page

    /// <summary>
    /// The profile and battle-log buttons open the website's pages of the player; ping and FPS
    /// are shown.
    /// </summary>
    [Fact]
    public void GeneralPageLinksPingAndFps()
    {
        Account a = LogIn();
        var opened = new List<string>();
        // Opened links are caught from log lines starting with "OpenURL "; Substring(8) strips
        // those eight characters of prefix. The hook is attached only around the two clicks, so
        // other log lines are not counted.
        Application.LogCallback hook = (text, trace, type) => {
            if (text.StartsWith("OpenURL ")) opened.Add(text.Substring(8));
        };
        OpenSettings();
        Application.logMessageReceived += hook;
        ClickButton(Page<Transform>("General/btnGoPlayerProfile"));
        ClickButton(Page<Transform>("General/btnGoBattleLog"));
        Application.logMessageReceived -= hook;
        string site = Client.Get().GetWebsiteURL() + "/player/" + a.id;
        // Both links are built from the player's page on the website, {site}/player/{id}: the
        // profile adds the character name, the battle log adds "/battlelogs". They are expected in
        // click order.
        Assert.Equal(new[] { site + "/" + MyPlayer.Get().core.charname, site + "/battlelogs" }, opened);

        // Ping has to read as digits followed by " ms", for example "42 ms". FPS has to be a
        // positive whole number without a leading zero, wrapped in a color tag with 6 to 8 hex
        // digits, for example "<color=#00FF00>60</color>".
        GameFixture.Wait(() => Regex.IsMatch(Page<TextMeshProUGUI>("General/txtPing").text, @"^\d+ ms$"));
        GameFixture.Wait(() => Regex.IsMatch(Page<TextMeshProUGUI>("General/txtFPS").text, @"^<color=#[0-9A-F]{6,8}>[1-9]\d*</color>$"));
    }

    /// <summary>
    /// Reports with the comment in a prompt, after a logout and a new login: cancelled, nothing is
    /// sent; with the local log ticked the log is uploaded with the comment; in a battle the comment
    /// also goes to the battle.
    /// </summary>
    [Fact]
    public void ErrorReportsUploadTheLog()
    {
        Account a = LogIn();
        // a logout and a new login: the messages still go to the WS logs
        Client.Get().ExecLogout();
        GameFixture.Wait(() => SplashController.Get() != null);
        GameFixture.RunFor(0.5f);
        // Files under the wslogs folder are counted before the new login, and there must be more
        // of them afterwards.
        int wsLogs = WsLogs();
        GameFixture.SubmitLogin(a.email, "secret");
        WaitMap();
        Assert.True(WsLogs() > wsLogs);
        OpenSettings();
        int uploads = Uploads().Count;
        ClickButton(Page<Transform>("General/btnLogGameError"));
        // Cancelling the report prompt with TriggerNo must leave the upload count unchanged.
        WaitModal("$title_game_error").TriggerNo(true);
        GameFixture.RunFor(0.3f);
        Assert.Equal(uploads, Uploads().Count);

        // When the comment is sent with the log ticked, a success description appears. Confirming
        // it also closes the settings window.
        Report("General/btnLogGameError", "$title_game_error", "The map froze");
        Assert.Equal("$log_report_successfully", WaitModal("$title_game_error").GetDescription());
        Confirm("$title_game_error");
        GameFixture.Wait(() => !Settings.gameObject.activeSelf);
        GameLogUploads.Upload upload = Uploads().Last();
        // The last upload must carry the log type "game", the comment and the player id, and its
        // log text must contain "UPLOAD".
        Assert.Equal(("game", "The map froze", a.id.ToString()), (upload.fields["tplog"], upload.fields["comment"], upload.fields["player_id"]));
        Assert.Contains("UPLOAD", upload.log);

        string battle_id;
        lock (GameServer.sync) {
            // A battle is started on the server under the lock, and battle.start is pushed to the
            // player's session. The wait then runs until the battle controls are enabled.
            battle_id = BattleRoutes.StartBattle("gm", new List<Account> { a }, null, (JArray)Battle.Data["gm"]);
            a.session.Push("battle.start", new JObject { ["battle_id"] = battle_id });
        }
        GameFixture.Wait(() => BattleController.Get() != null && Controls.Get()?.actionsInput.Battle.enabled == true, 20);
        GameFixture.RunFor(0.3f);
        GameFixture.Press(Key.Escape);
        GameFixture.Wait(() => Settings.gameObject.activeSelf);
        // During a battle the profile button is hidden. The battle report goes up as "battlenow"
        // with the battle id, and the server also keeps the comment for that battle.
        Assert.False(Page<Transform>("General/btnGoPlayerProfile").gameObject.activeSelf);
        Report("General/btnLogBattleError", "$title_battlenow_error", "A card did nothing");
        Confirm("$title_battlenow_error");
        upload = Uploads().Last();
        Assert.Equal(("battlenow", battle_id), (upload.fields["tplog"], upload.fields["battle_id"]));
        lock (GameServer.sync) {
            Assert.Contains((a.id, battle_id, "A card did nothing"), SettingsRoutes.comments);
        }
    }

    /// <summary>
    /// WsLogs counts every file at any depth under the wslogs folder in the working directory.
    /// </summary>
    static int WsLogs() => Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "wslogs"), "*", SearchOption.AllDirectories).Length;

    static List<GameLogUploads.Upload> Uploads()
    {
        // The received list is locked while it is copied, so the test works on a snapshot that
        // later uploads cannot change.
        lock (GameLogUploads.received) {
            return GameLogUploads.received.ToList();
        }
    }

    /// <summary>
    /// The report button's prompt, with a comment and the local log ticked.
    /// </summary>
    static void Report(string button, string title, string comment)
    {
        ClickButton(Page<Transform>(button));
        Modal prompt = WaitModal(title);
        prompt.goTextArea.GetComponentInChildren<TMP_InputField>().text = comment;
        // Clicking the toggle flips it, so it is clicked only when it is not already checked.
        if (!prompt.IsChecked()) {
            ClickPointer(prompt.goToggle.transform);
        }
        prompt.GetButtonOk().onClick.Invoke();
    }

    #endregion

    #region tutorials

    /// <summary>
    /// The battle reset forgets only the battle tutorials; the full reset asks the server, forgets
    /// them all and logs out, so the next settings window shows its tutorial again.
    /// </summary>
    [Fact]
    public void TutorialsReset()
    {
        Account a = LogIn();
        // Both tutorials are marked as done, using the same value the intro stores when it is
        // dismissed.
        GameData.SetString(DataPrefix.TUTORIAL, "battle_intro", "0.0.0");
        GameData.SetString(DataPrefix.TUTORIAL, "settings_intro", "0.0.0");
        OpenSettings();
        OpenSection("Interface");
        // The battle reset empties only battle_intro and leaves settings_intro as it was.
        ClickButton(Page<Transform>("Interface/btnResetBattleTutorials"));
        Confirm("$reset_battle_tutorials_title");
        Assert.Equal("", GameData.GetString(DataPrefix.TUTORIAL, "battle_intro"));
        Assert.Equal("0.0.0", GameData.GetString(DataPrefix.TUTORIAL, "settings_intro"));

        // The full reset logs the player out to the splash and empties settings_intro, so the
        // first Esc after the next login shows the intro again.
        ClickButton(Page<Transform>("Interface/btnResetTutorials"));
        Confirm("$reset_tutorials_title");
        GameFixture.Wait(() => SplashController.Get() != null);
        Assert.Equal("", GameData.GetString(DataPrefix.TUTORIAL, "settings_intro"));

        GameFixture.RunFor(0.5f);
        GameFixture.SubmitLogin(a.email, "secret");
        WaitMap();
        GameFixture.Press(Key.Escape);
        GameFixture.Wait(() => CanvasController.Tutorial().IsVisible("settings_intro"));
    }

    static Transform Step(string path) => GameFixture.Find<Transform>("Canvas/Tutorial/" + path);

    /// <summary>
    /// With no language chosen the splash asks for one, then shows the notice on the game's state
    /// once per version; the first map asks which way WASD walks.
    /// </summary>
    [Fact]
    public void FirstRunSteps()
    {
        // The language and the notice flag for this version are saved here and put back at the
        // end, along with the wasd_mode that LogIn sets by default.
        Language language = GameData.language;
        bool noticeSeen = GameData.GetBool(DataPrefix.GAMESTATE, Application.version);
        GameData.language = Language.NONE;
        GameData.SetBool(DataPrefix.GAMESTATE, Application.version, false);
        game.StartGame();
        // With no language set, the language step comes first; choosing en_US stores it. The
        // notice on the game's state follows, and dismissing it stores true for this version.
        GameFixture.Wait(() => CanvasController.Tutorial().IsVisible("language") && Step("Login/Language").gameObject.activeSelf);
        GameFixture.RunFor(0.1f);
        ClickButton(Step("Login/Language/btnEnUS"));
        Assert.Equal(Language.en_US, GameData.language);
        GameFixture.Wait(() => CanvasController.Tutorial().IsVisible("gaming_state") && Step("Login/GamingState").gameObject.activeSelf);
        GameFixture.RunFor(0.1f);
        ClickButton(Step("Login/GamingState/btnOk"));
        Assert.False(CanvasController.Tutorial().visible);
        Assert.True(GameData.GetBool(DataPrefix.GAMESTATE, Application.version));

        // With wasd_mode 0, the WASD choice tutorial opens on the map. While it is open, Esc does
        // not open the settings window.
        LogIn(wasdMode: 0);
        GameFixture.Wait(() => CanvasController.Tutorial().IsVisible("wasd_choice") && Step("Map/WasdChoice").gameObject.activeSelf);
        GameFixture.RunFor(0.1f);
        GameFixture.Press(Key.Escape);
        Assert.False(Settings.gameObject.activeSelf);
        // Holding W swaps the W key image to its "key_w_pressed" sprite.
        Keyboard.current.Press(Key.W);
        GameFixture.RunFor(0.1f);
        Assert.Equal("key_w_pressed", Step("Map/WasdChoice/go2/WASD/W").GetComponent<Image>().sprite.name);
        Keyboard.current.Release(Key.W);
        // Picking the highlighted layout stores TOP_RIGHT, maps W to it, closes the tutorial and
        // re-enables the map controls.
        ClickButton(Step("Map/WasdChoice/go2/BtnPick"));
        Assert.False(CanvasController.Tutorial().visible);
        Assert.Equal(ControlDirectional.TOP_RIGHT, SettingsController.directionalMode);
        Assert.Equal(KeyDir.TOP_RIGHT, MyPlayer.Get().GetKeyDirByLetter("W"));
        Assert.True(Controls.Get().actionsInput.Map.enabled);

        GameData.language = language;
        GameData.SetBool(DataPrefix.GAMESTATE, Application.version, noticeSeen);
        GameData.SetInt(DataPrefix.SETTINGS, "wasd_mode", 1);
    }

    #endregion

    #region cash shop

    /// <summary>
    /// Outfit waits until the section is active and lists an entry whose name contains the text,
    /// then returns the first such entry.
    /// </summary>
    static OutfitEntry Outfit(string section, string name)
    {
        OutfitContent content = GameFixture.Find<OutfitContent>("Canvas/CashShop/Contents/" + section);
        GameFixture.Wait(() => content.gameObject.activeSelf && content.GetComponentsInChildren<OutfitEntry>().Any(e => e.transform.Find("txtName").GetComponent<TextMeshProUGUI>().text.Contains(name)));
        GameFixture.RunFor(0.1f);
        return content.GetComponentsInChildren<OutfitEntry>().First(e => e.transform.Find("txtName").GetComponent<TextMeshProUGUI>().text.Contains(name));
    }

    static void ClickOutfit(OutfitEntry entry)
    {
        ClickPointer(entry.transform.Find("ckPointer"));
    }

    /// <summary>
    /// A deep copy is taken under the lock, so the caller can read it after the lock is released
    /// while the server keeps changing the original.
    /// </summary>
    static JObject ServerCore(Account a)
    {
        lock (GameServer.sync) {
            return (JObject)a.core.DeepClone();
        }
    }

    /// <summary>
    /// A task done by playing (reaching Summercity: "Traveler") moves the alpha tasks panel and pays
    /// a token, which unlocks the shop; an outfit is bought with it (one costing more tokens than the
    /// player has is not offered), worn, taken off and shown on top; the purchases page refunds the
    /// token for gold.
    /// </summary>
    [Fact]
    public void CashShopBuyWearAndRefund()
    {
        // Deleting the unlock flag hides the shop button at the start. The player is set up with
        // 2000 gold on map 7, and the step with D leads to the next map.
        GameData.DeleteKey(DataPrefix.PANELS_UNLOCKED, "cashshop");
        Account a = LogIn(acc => {
            acc.core["currency_gold"] = 2000;
            acc.core["current_map"] = 7;
            acc.core["current_cell"] = new JObject { ["x"] = 10, ["y"] = 6, ["z"] = 0 };
        });
        Assert.False(GameFixture.Find<Transform>("Canvas/PanelsBar/CashShop").gameObject.activeSelf);
        GameFixture.Press(Key.D);
        GameFixture.WaitMap(10);
        GameObject button = GameFixture.Find<Transform>("Canvas/PanelsBar/CashShop").gameObject;
        GameFixture.Wait(() => button.activeSelf);
        // Reaching that map completes the first alpha task. The server then holds one token, and
        // the tasks panel, opened and closed with T, shows "1 / 5" and a resource of "1".
        Assert.Equal(1, (int)ServerCore(a)["alpha_tokens"]);
        GameFixture.Press(Key.T);
        AlphaTasksController tasks = CanvasController.AlphaTasks();
        GameFixture.Wait(() => tasks.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "1 / 5"));
        GameFixture.Wait(() => tasks.GetComponentInChildren<ResourceBox>().GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "1"));
        GameFixture.Press(Key.T);

        ClickButton(button.transform);
        ClickPointer(GameFixture.Find<OutfitSection>("Canvas/CashShop/Sections/Face"));
        OutfitEntry glasses = Outfit("Face", "Round Glasses");
        ClickOutfit(glasses);
        Confirm("$buy_cosmetic");
        GameFixture.Wait(() => MyPlayer.Get().GetOutfit(22) != null);
        // The glasses are bought with the token: the tokens drop to 0 and the gold stays at 2000,
        // on the client and on the server alike.
        Assert.Equal((0, 2000), (MyPlayer.Get().core.alpha_tokens, MyPlayer.Get().GetGold()));
        Assert.Equal((0, 2000), ((int)ServerCore(a)["alpha_tokens"], (int)ServerCore(a)["currency_gold"]));

        ClickPointer(GameFixture.Find<OutfitSection>("Canvas/CashShop/Sections/Back"));
        // Clicking the cloak opens no purchase prompt and adds no outfit 24.
        ClickOutfit(Outfit("Back", "Traveler Cloak"));
        GameFixture.RunFor(0.3f);
        Assert.Null(ModalController.Get().GetModal());
        Assert.Null(MyPlayer.Get().GetOutfit(24));

        ClickPointer(GameFixture.Find<OutfitSection>("Canvas/CashShop/Sections/Face"));
        // Clicking an owned outfit puts it on (face_id 22) and clicking it again takes it off
        // (null), and the server follows each change. The top toggle sets show_ontop on the
        // server's outfit record and on the client.
        ClickOutfit(glasses);
        GameFixture.Wait(() => MyPlayer.Get().core.face_id == 22);
        Assert.Equal(22, (int?)ServerCore(a)["face_id"]);
        ClickOutfit(glasses);
        GameFixture.Wait(() => MyPlayer.Get().core.face_id == null);
        Assert.Null((int?)ServerCore(a)["face_id"]);
        ClickPointer(glasses.transform.Find("toggleTop"));
        GameFixture.Wait(() => {
            lock (GameServer.sync) {
                return (bool)a.player["outfits"].First(o => (int)o["outfit_id"] == 22)["show_ontop"];
            }
        });
        Assert.True(MyPlayer.Get().GetOutfit(22).core.show_ontop);
        ClickButton(GameFixture.Find<Transform>("Canvas/CashShop/btnBack"));

        OpenSettings();
        OpenSection("Purchases");
        Assert.Single(Page<Transform>("Purchases/goTable").GetComponentsInChildren<PurchaseEntry>());
        ClickButton(Page<Transform>("Purchases/btnRefund"));
        Confirm("$refund_tokens");
        // A refund removes the outfit and returns the token, and the gold falls from 2000 to 1500,
        // a cost of 500. The purchases table ends up empty.
        GameFixture.Wait(() => MyPlayer.Get().outfits.Count == 0 && MyPlayer.Get().core.alpha_tokens == 1);
        Assert.Empty(Page<Transform>("Purchases/goTable").GetComponentsInChildren<PurchaseEntry>());
        Assert.Equal((1, 1500), ((int)ServerCore(a)["alpha_tokens"], (int)ServerCore(a)["currency_gold"]));
        lock (GameServer.sync) {
            Assert.Empty(a.player["outfits"]);
        }
    }

    #endregion

    #region test scenes

    /// <summary>
    /// Sprites counts only the grid's direct children that carry a SpriteController.
    /// </summary>
    static int Sprites()
    {
        Transform grid = GridController.Get().transform;
        return Enumerable.Range(0, grid.childCount).Count(i => grid.GetChild(i).GetComponent<SpriteController>() != null);
    }

    /// <summary>
    /// Each test scene, opened from the start by its name, builds what its component lays out on
    /// its grid, every sprite on a cell; the later three log no error. (TestMonster's generic attack
    /// animation gets no columns from the one blank sprite the engine stand-in loads for its sheet.)
    /// </summary>
    [Fact]
    public void EachTestSceneRuns()
    {
        // Errors and exceptions are collected into one list. The handler is subscribed again after
        // each Boot, and the list is checked once, at the end.
        var errors = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(condition);
        };
        game.Boot("Scenes/Tests/TestMonster");
        Application.logMessageReceived += log;
        // TestMonster must lay out more than 20 sprites, one of them named "FL-running", and every
        // sprite must have a map cell.
        GameFixture.Wait(() => GameObject.Find("TestMonster") != null && Sprites() > 20);
        GameFixture.RunFor(1);
        Assert.NotNull(GridController.Get().transform.Find("FL-running"));
        Assert.All(GridController.Get().GetComponentsInChildren<SpriteController>(), s => Assert.NotNull(s.mcell));

        game.Boot("Scenes/Tests/TestOutfit");
        Application.logMessageReceived += log;
        // TestOutfit must list 9 parts and 36 sprites, and its first part's label must read
        // "Head(Hat)".
        GameFixture.Wait(() => GameObject.Find("TestOutfit")?.transform.Find("goParts").childCount == 9);
        Assert.Equal(36, Sprites());
        Transform hat = GameObject.Find("TestOutfit").transform.Find("goParts").GetChild(0);
        Assert.Equal("Head(Hat)", hat.GetComponentInChildren<TextMeshProUGUI>().text);

        game.Boot("Scenes/Tests/TestSFX");
        Application.logMessageReceived += log;
        GameFixture.Wait(() => GameObject.Find("TestSFX")?.GetComponentsInChildren<TMP_Dropdown>().All(d => d.options.Count > 0) == true);
        // The first dropdown of TestSFX must offer one option for each job in the client database.
        Assert.Equal(Client.DB.job.Count, GameObject.Find("TestSFX").GetComponentsInChildren<TMP_Dropdown>()[0].options.Count);

        game.Boot("Scenes/Tests/TestZIndex");
        Application.logMessageReceived += log;
        // the dressed players come a second after the start; the gatherers' bars fill in 3 s
        GameFixture.Wait(() => GameObject.Find("TestZIndex") != null && Sprites() >= 25);
        // 3.5 units of run time cover the 3 s bar fill, after which every sprite must have a cell
        // and no error may have been logged.
        GameFixture.RunFor(3.5f);
        Assert.All(GridController.Get().GetComponentsInChildren<SpriteController>(), s => Assert.NotNull(s.mcell));
        Assert.Empty(errors);
    }

    #endregion
}
