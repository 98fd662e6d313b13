/*
 * Runs the splash screen: on start it hides both forms, waits for the client connection, clears
 * player and service state, loads the database and then lets LoginController try its auto-fill. It
 * owns the switching between the login and register panels, the music and language toggles, and,
 * for a local client only, developer buttons to switch server, purge local files and reset
 * preferences. The static instance also carries upgrade data from a failed legacy login to the
 * register form.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SplashController : ImprovedMonoBehavior {
    [SerializeField] private Button btnLogin,btnRegister,btnServer,btnPurge,btnClearTuto,btnBGM,btnPtBr,btnEnUs;
    [SerializeField] GameObject goLogin, goRegister,goBGMEnabled, goBGMDisabled, goDevButtons;
    [SerializeField] private TextMeshProUGUI txtServer;
    private WsPlayerUpgradeData upgrade;
    private static SplashController _this;
    public static SplashController Get() { return _this; }
    /// <summary>
    /// Panels slide between posOut, 50 units below, and posBase.
    /// </summary>
    private Vector3 posOut = new Vector3(0f, -50f, 0f);
    private Vector3 posBase = new Vector3(0f, 0f, 0f);

    private void Awake() {
        _this = this;
        AddListeners();
    }

    private async void Start() {
        Logz.TryUnsetBattle();
        SetLocalButtons();
        goLogin.SetAlpha(0.0f);
        // Both forms start hidden at zero alpha so HideShow can fade one in.
        goLogin.Hide();
        goRegister.SetAlpha(0.0f);
        goRegister.Hide();

        // wait client to set and open
        Overlay overlay = CanvasController.Overlay();
        overlay.FadeOverlay(0.5f, "$connecting_to_server...");
        await Client.Get().WaitOpen();
        
        // State is cleared only after the connection opens and before LoadDB, so returning to this
        // screen starts without earlier player, battle, chat, party or world data.
        UnsetEverything();
        
        await Client.LoadDB();

        RequestTranslate();
        overlay.FadeOverlay(0);

        Translator.CheckData();
        TutorialController.Trigger(TutxTrigger.GAME_SPLASH);
        // Get returns null when no login panel has run Awake, and the check skips auto-fill then.
        LoginController.Get()?.AutoFill();
    }

    private void OnDestroy() {
        _this = null;
    }

    private void AddListeners() {
        btnLogin.onClick.AddListener(OpenLogin);
        btnRegister.onClick.AddListener(OpenRegister);
        btnBGM.onClick.AddListener(ToggleBGM);
        btnPtBr.onClick.AddListener(() => { ClickSetLanguage(Language.pt_BR); });
        btnEnUs.onClick.AddListener(() => { ClickSetLanguage(Language.en_US); });
        AudioController.Get().PlayMusic(MusicCode.SYSTEM_LOGIN, true);
        UpdateBGM();
        UpdateLanguageButtons();
    }

    private void UnsetEverything() {
        MyPlayer.Destroy();
        UIX.SetLoading(null);
        BattleService.UnsetData();
        ChatService.UnsetData();
        PartyService.UnsetData();
        WorldService.UnsetData();
    }

    private void SetLocalButtons() {
        // Developer buttons and their listeners are only set up for a local client.
        if(!Client.IsLocal()) { return; }
        goDevButtons.SetActive(true);
        Client client = Client.Get();
        btnServer.onClick.AddListener(ClickToggleServer);
        txtServer.text = client.connectLocal ? "Local" : "Remote";
        btnPurge.onClick.AddListener(() => { OnClickPurge(); });
        btnClearTuto.onClick.AddListener(() => { OnClickClearTuto(); });
    }

    private async void ClickToggleServer() {
        Debug.Log("SplashController.ClickToggleServer()");
        txtServer.text = "...";
        // The button is disabled and its label blanked before the switch starts.
        btnServer.interactable = false;
        await CanvasController.Overlay().FadeSemiOverlay("toggling_server...");
        Client.Get().ToggleServer();
    }

    public Button GetLoginButton() {
        return btnLogin;
    }

    private void ToggleBGM() {
        AudioController.Get().ToggleEnabled(AudioChannel.MASTER);
        UpdateBGM();
    }

    private void UpdateBGM() {
        bool enabled = AudioController.Get().IsEnabled(AudioChannel.MASTER);
        goBGMEnabled.SetActive(enabled);
        goBGMDisabled.SetActive(!enabled);
    }

    public void ClickSetLanguage(Language lg) {
        Debug.Log("ClickSetLanguage() " + lg);
        GameData.language = lg;
        Translator.UpdateLgData(true);
        RequestTranslate();
        UpdateLanguageButtons();
    }

    private void UpdateLanguageButtons() {
        Language lg = GameData.language;
        Color off = new Color(0.3f, 0.3f, 0.3f);
        // The active language button is white and the other dimmed to grey.
        btnPtBr.GetComponent<Image>().color = lg == Language.pt_BR ? Color.white : off;
        btnEnUs.GetComponent<Image>().color = lg == Language.en_US ? Color.white : off;
    }

    #region Appear, Go Away

    public void OpenLogin() {
        HideShow(goRegister, goLogin);
    }

    public void OpenRegister() {
        HideShow(goLogin, goRegister);
    }

    #endregion

    #region Upgrade

    public static void SetUpgrade(WsPlayerUpgradeData data) {
        // Requires a SplashController instance; storing the data and opening the register panel
        // lets its AutoFill read it.
        _this.upgrade = data;
        _this.OpenRegister();
    }

    public static WsPlayerUpgradeData GetUpgrade() {
        return _this.upgrade;
    }

    #endregion

    public async void HidePanel(GameObject go) {
        // Fade and slide run together over 0.2 seconds from posBase down to posOut; the panel is
        // deactivated only after the slide ends.
        go.FadeTo(0, 0.2f);
        go.transform.SetAnchored(posBase);
        await go.transform.TranslateTo(posOut, 0.2f, EasingFunctions.Cubic.Out);
        go.Hide();
    }

    private void HideShow(GameObject goHide, GameObject goShow) {
        // The other panel is hidden at once, while the shown one fades in over 0.2 seconds and
        // rises from posOut over 0.5.
        goHide.Hide();

        goShow.SetAlpha(0);
        goShow.transform.SetAnchored(posOut);
        goShow.FadeTo(1, 0.2f);
        goShow.transform.TranslateTo(posBase, 0.5f, EasingFunctions.Cubic.Out);
    }

    private async void OnClickPurge() {
        ModalController mCtrl = ModalController.Get();
        if(!await mCtrl.WaitConfirm("$are_you_sure", "$purge_ask_description", null, null, ConfirmMode.DANGER)) {
            return;
        }
        Overlay overlay = CanvasController.Overlay();
        await overlay.FadeSemiOverlay("$purging_local_files...");
        // After purging, the database is downloaded again and saved login data is forgotten before
        // the confirmation alert.
        Client.PurgeDB();
        await overlay.FadeSemiOverlay("$downloading_files_again...");
        await Client.LoadDB();
        overlay.HideOverlay();
        Client.ForgetLoginData();
        mCtrl.Alert("$done", "$purge_done_description");
	}

    private async void OnClickClearTuto() {
        ModalController mCtrl = ModalController.Get();
        bool confirmed = await mCtrl.WaitConfirm("$are_you_sure", "$clear_tuto_ask_description", null, null, ConfirmMode.DANGER);
        if(!confirmed) { return; }
        // Resets tutorial progress, language and directional mode, then writes all loaded data.
        GameData.DeletePlayerPrefs();
	}
}
