/*
 * PVP arena window that shows the player's rank and fame, lists players of that rank from the
 * server, and joins or leaves the matchmaking queue. queued and dtJoined are static, so queue
 * state outlives the window. The static LeaveQueue and TrySetQtyNow let outside code reset the
 * state or push a new queued count. SetQueued keeps the button and the panel bar timer in step
 * with the state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PVPArenaController : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] private Button btnBack;
    [SerializeField] private Button btnJoinLeaveQueue;
    [SerializeField] private TMP_Text txtButton;
    [SerializeField] private TMP_Text txtLevel;
    [SerializeField] private TMP_Text txtPlayersNow;
    [SerializeField] private TMP_Text txtPlyersRank;
    [SerializeField] private GameObject goList;
    [SerializeField] private Image imgButton;
    [SerializeField] private SliderControlller fameSlider;
    // --
    private static bool queued = false;
    private static DateTime dtJoined;

    void Start()
    {
        // ------------------------------------------------------
        // Buttons
        btnBack.onClick.AddListener(() => { CloseWindow(); });
        btnJoinLeaveQueue.onClick.AddListener(() => { JoinLeaveQueue(); });
    }

    void OnDisable() {}

    // ------------------------------------------------------
    // Start/Stop Display
    public void OpenWindow()
    {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this, true);
        SetData();
    }

    public bool CloseWindow() {
        gameObject.TryHide();
        UIX.DisableCommands();
        return UIX.RemoveWindowStack(this, true);
    }

    public static void RequestClose() {
        PVPArenaController win = CanvasController.PVPArena();
        if (win != null && win.gameObject.activeSelf) {
            win.CloseWindow();
        }
    }

    // ------------------------------------------------------
    // Setup
    private void SetData() {
        MyPlayer player = MyPlayer.Get();

        txtLevel.text = "Rank " + player.core.pvp_level.ToString();
        fameSlider.SetValue(0, 100, false, false);
        fameSlider.ShowPartial();
        fameSlider.SetValue(player.core.pvp_fame, 100, true, true);
        
        UpdateButton();
        FetchPlayers();
    }

    /// <summary>
    /// The list is cleared and the count shows "..." until the server answers. On a failed status
    /// the list stays empty and "..." remains.
    /// </summary>
    private async void FetchPlayers() {
        Debug.Log("FetchPlayers()");

        MyPlayer player = MyPlayer.Get();
        goList.transform.Empty();
        txtPlyersRank.text = Translator.Translate("$pvp_players_on_rank@" + player.core.pvp_level.ToString());
        SetQtyNow("...");

        // --------------------------------
        // LOAD LIST FROM SERVER
        // --------------------------------
        WsPVPPlayersData remote = await PVPService.GetPlayers();
        if (remote.status) {
            remote.players.ForEach(CreatePlayerList);
            SetQtyNow(remote.qnow.ToString());
        }
    }

    private void CreatePlayerList(DBPlayer core) {
        Debug.Log("CreatePlayerList()");
        UIX.Add("Prefabs/UI/PVP/PVPArenaEntry", true, goList).GetComponent<PVPArenaEntry>().SetCore(core);
    }

    // ------------------------------------------------------
    // Queue
    private void SetQtyNow(string value) {
        txtPlayersNow.text = Translator.Translate("$pvp_players_queued_right_now@" + value);
    }

    public static void TrySetQtyNow(int value) {
        PVPArenaController ctrl = CanvasController.PVPArena();
        if (ctrl != null) {
            ctrl.SetQtyNow(value.ToString());
        }
    }

    /// <summary>
    /// A confirmation is asked only when leaving. The verb picks both the progress text and the
    /// failure text, so both must exist as "$pvp_joining_queue", "$pvp_leaving_queue" and their
    /// "$failed_" forms.
    /// </summary>
    private async void JoinLeaveQueue() {
        // if queued and request leave, prompt first
        if (queued) {
            if (!await ModalController.Get().WaitConfirm("$are_you_sure", "$pvp_leave_queue")) {
                return;
            }
        }

        string verb = queued ? "leaving" : "joining";
        WsHelper.BeforeSend("$pvp_" + verb + "_queue");
        WsPVPQueueData remote = await (queued ? PVPService.LeaveQueue() : PVPService.JoinQueue());

        // if leaving the queue... or worst case scenario, joins the queue
        if (queued || remote.queued) {
            CanvasController.Overlay().HideOverlay();
        }

        WsHelper.AfterSend(remote, () => {
            SetQueued(remote);
        }, "$failed_" + verb + "_queue");
    }

    /// <summary>
    /// The join time is taken from the local clock when the reply is handled. The "PVPArena" panel
    /// label starts its timer from that time, or stops it when no longer queued.
    /// </summary>
    private void SetQueued(WsPVPQueueData result) {
        queued = result.queued;
        dtJoined = DateTime.Now;
        SetQtyNow(result.qnow.ToString());
        UpdateButton();

        PanelBarLabel lbl = PanelsBarController.Get().GetLabel("PVPArena");
        if (lbl != null) {
            if (queued) {
                lbl.StartTimer(dtJoined);
            } else {
                lbl.StopTimer();
            }
        }
    }

    /// <summary>
    /// Clears the queue flag without contacting the server. Any exception from reaching the label
    /// is swallowed, for example when PanelsBarController.Get() returns null after the bar is
    /// destroyed.
    /// </summary>
    public static void LeaveQueue() {
        queued = false;
        try {
            PanelBarLabel lbl = PanelsBarController.Get().GetLabel("PVPArena");
            if (lbl != null) {
                lbl.StopTimer();
            }
        } catch (Exception) {}
    }

    /// <summary>
    /// Queued shows the leave text on a red button; not queued shows the join text on a blue one.
    /// </summary>
    private void UpdateButton() {
        txtButton.text = Translator.Translate(queued ? "$pvp_on_queue ($pvp_click_to_leave)" : "$pvp_join_queue");
        string suffix = queued ? "red" : "blue";
        imgButton.sprite = UIX.LoadSprite("UI/Buttons/common_btn_" + suffix);
    }
}
