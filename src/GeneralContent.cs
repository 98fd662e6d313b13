/*
 * General settings page with links that open the player's profile and battle logs on the website,
 * error reporting, leave and restart battle buttons, and ping and FPS readouts driven by two Tick
 * intervals. OnEnable checks for a BattleController to decide whether a battle is running. It then
 * shows battle-only or world-only elements, picks the battle error type and fires both ticks.
 * Error reports go through ShowReportErrorModal. That method can upload a local log through Logz
 * and, during a battle, send the comment through BattleService.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GeneralContent : SettingsContent {

  [SerializeField] Button btnGoPlayerProfile;
  [SerializeField] Button btnGoBattleLog;
  [SerializeField] Button btnLogBattleError;
  [SerializeField] Button btnLogGameError;
  [SerializeField] TextMeshProUGUI txtLogBattleError;
  [SerializeField] TextMeshProUGUI txtPing;
  [SerializeField] TextMeshProUGUI txtFPS;
  [SerializeField] Button btnLeaveBattle;
  [SerializeField] Button btnRestart;

  [SerializeField]
  private List<GameObject> goBattleElements = new List<GameObject>();

  [SerializeField]
  private List<GameObject> goGameElements = new List<GameObject>();

  /// <summary>
  /// Refreshed on each OnEnable from whether a BattleController exists.
  /// </summary>
  private bool inBattle = false;
  /// <summary>
  /// "battlenow" during a battle, otherwise "battlelast". It is used both in the error button's
  /// label key and as the report type.
  /// </summary>
  private string typeBattle = "";
  private Tick tickMS;
  private Tick tickFPS;

  void Awake() {
    this.btnGoPlayerProfile.onClick.AddListener(this.OnPlayerProfileClick);
    this.btnGoBattleLog.onClick.AddListener(this.OnBattleLogClick);
    this.btnLogBattleError.onClick.AddListener(this.OnLogBattleErrorClick);
    this.btnLogGameError.onClick.AddListener(this.OnLogGameErrorClick);
    this.btnLeaveBattle.onClick.AddListener(this.OnLeaveBattleClick);
    this.btnRestart.onClick.AddListener(this.OnRestartClick);

    // Both readouts use an interval of 1000 and are also fired in OnEnable, so they update when
    // the page is shown.
    this.tickMS = Tick.SetInterval(this.gameObject, 1000, this.SetPing);
    this.tickFPS = Tick.SetInterval(this.gameObject, 1000, this.SetFPS);
  }

  public override void OnEnable() {
    Debug.Log("GeneralContent.OnEnable()");

    this.inBattle = BattleController.Get() != null;
    this.typeBattle = this.inBattle ? "battlenow" : "battlelast";

    // Battle-only and world-only elements are mutually exclusive, so exactly one of the two groups
    // is active.
    this.goBattleElements.ForEach(go => go.SetActive(this.inBattle));
    this.goGameElements.ForEach(go => go.SetActive(!this.inBattle));
    // Builds "$log_battlenow_error" or "$log_battlelast_error" and translates it.
    this.txtLogBattleError.text = ("$log_" + this.typeBattle + "_error").Translate();
    this.tickMS.Fire();
    this.tickFPS.Fire();

    // Without a tutorial canvas, no tutorial trigger is sent.
    if (CanvasController.Tutorial() == null) return;

    if (this.inBattle) {
      TutorialController.Trigger(TutxTrigger.OPEN_SETTINGS_IN_BATTLE);
    } else {
      TutorialController.Trigger(TutxTrigger.OPEN_SETTINGS_IN_WORLD);
    }
  }


  /// <summary>
  /// Prompts for a comment, with a checkbox for sending the local log. Cancel or empty text ends
  /// the report. If the box is checked, player, type and comment are set on Logz; for "battlelast"
  /// the battle id is also taken from the last battle file's name, then the log is uploaded. For
  /// "battlenow" the comment is also sent to BattleService. A success closes the settings window.
  /// </summary>
  public async void ShowReportErrorModal(string tplog) {
    ModalController mCtrl = ModalController.Get();
    Overlay overlay = CanvasController.Overlay();
    string title = "$title_" + tplog + "_error";

    Modal modal = await mCtrl.WaitPrompt(
      title,
      "$log_what_happened",
      "$tell_me_what_just_happened",
      "$send",
      "$cancel",
      b => {
        b.EnableCheckbox("$send_locallog_" + tplog);
      }
    );

    // An empty comment is treated like a cancel, and nothing is uploaded or sent.
    if (!modal.result || modal.txtValue == "") {
      Debug.Log("submit cancelled by user.");
      return;
    }

    overlay.MoveToFront();
    WsGenericData result;

    if (modal.IsChecked()) {
      Logz logz = Logz.Get();
      logz.SetData("player_id", MyPlayer.Get().core.id);
      logz.SetData("tplog", tplog);
      logz.SetData("comment", modal.txtValue);
      string filename = "";

      // Only a report on the last battle needs a log file name. Without one, the report fails with
      // an alert before any upload.
      if (tplog == "battlelast") {
        filename = logz.GetLastBattleFileName();

        if (filename == "") {
          mCtrl.Alert(title, "$log_report_failed@$no_lastbattle_found");
          return;
        }

        try {
          // Takes the text between "battle-" and ".txt", so "battle-4821.txt" yields "4821". A
          // name with no match makes matches[0] throw, which is reported as a missing battle id.
          string pattern = @"battle\-(.*)\.txt";
          MatchCollection matches = Regex.Matches(filename, pattern);
          logz.SetData("battle_id", matches[0].Groups[1].Value);
        } catch (System.Exception) {
          mCtrl.Alert(title, "$log_report_failed@$no_battleid_found");
          return;
        }
      }

      await overlay.FadeOverlay(.5f, "$uploading_log...");
      await logz.Upload(filename);
    }

    overlay.HideOverlay();
    // Starts as success, so "game" and "battlelast" reports reach the success alert without any
    // server comment call.
    result = new WsGenericData() { status = true };

    // Only a running battle sends the comment to the battle service. Its status decides between
    // the success alert and the failure alert.
    if (tplog == "battlenow") {
      await overlay.FadeOverlay(.5f, "$sending_report");
      result = await BattleService.AddCommentLog(modal.txtValue);
      overlay.HideOverlay();
    }

    if (result.status) {
      await mCtrl.WaitAlert(title, "$log_report_successfully");
      CanvasController.Settings().CloseWindow();
    } else {
      mCtrl.Alert(title, "$log_report_failed@" + result.error);
    }
  }

  private void SetPing() {
    this.txtPing.text = Client.Get().PingFormatted();
  }

  /// <summary>
  /// The thresholds cascade and the lowest one that matches wins. For example, 45 fps passes
  /// &lt;=60 and &lt;=50 but not &lt;=40, so it gets NORMAL. Anything above 60 stays AMAZING, and
  /// 30 or below is REALLYBAD.
  /// </summary>
  private void SetFPS() {
    int fps = Client.Get().avgFPS.Get();
    Color color = UIX.systemHealth[SystemHealth.AMAZING];

    if (fps <= 60) {
      color = UIX.systemHealth[SystemHealth.GOOD];
    }

    if (fps <= 50) {
      color = UIX.systemHealth[SystemHealth.NORMAL];
    }

    if (fps <= 40) {
      color = UIX.systemHealth[SystemHealth.BAD];
    }

    if (fps <= 30) {
      color = UIX.systemHealth[SystemHealth.REALLYBAD];
    }

    // Wraps the number in a TextMeshPro color rich-text tag using the chosen colour's hex code.
    this.txtFPS.text = string.Format($"<color={color.HexCode()}>{fps}</color>");
  }

  private void OnPlayerProfileClick() {
    MyPlayer player = MyPlayer.Get();

    Application.OpenURL(
      Client.Get().GetWebsiteURL() + "/player/" + player.core.id + "/" + player.core.charname
    );
  }

  private void OnBattleLogClick() {
    MyPlayer player = MyPlayer.Get();

    Application.OpenURL(
      Client.Get().GetWebsiteURL() + "/player/" + player.core.id + "/battlelogs"
    );
  }

  private void OnLogGameErrorClick() {
    this.ShowReportErrorModal("game");
  }

  private void OnLogBattleErrorClick() {
    // Uses the type chosen in the latest OnEnable, so the same button reports the current battle
    // or the last one.
    this.ShowReportErrorModal(typeBattle);
  }

  private void OnLeaveBattleClick() {
    BattleController.Get().AskLeaveBattle();
  }

  /// <summary>
  /// Restart acts only inside the Unity editor. In a built player the click does nothing.
  /// </summary>
  private void OnRestartClick() {
    if (Application.isEditor) {
      BattleController.Get().RestartBattle();
    }
  }
}
