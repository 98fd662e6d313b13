/*
 * Shows a window of the player's alpha tasks grouped by patch, with one selectable patch entry per
 * distinct patch and the tasks of the selected patch listed beside it. Opening the window rebuilds
 * the patch entries, then selects the remembered patch or the first entry. Clicking an entry
 * routes back through the static instance to SelectPatch, which rebuilds the task list and updates
 * every entry's highlight. Patch entries compute their reward progress from a static task list
 * that ShowPatches fills before creating them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AlphaTasksController : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] private GameObject goPatchList;
    [SerializeField] private GameObject goListTasks;
    [SerializeField] private ResourceBox rTokens;
    [SerializeField] private VerticalLayoutGroup vertLGroup;
    [SerializeField] private Button btnBack;

    /// <summary>
    /// Set in Start and cleared in OnDestroy, so Get returns null before Start runs or after the
    /// window is destroyed.
    /// </summary>
    private static AlphaTasksController _this;
    List<PatchEntry> patches = new List<PatchEntry>();

    /// <summary>
    /// Seconds since the last forced layout rebuild in Update; it resets once it passes
    /// dtRefreshTick.
    /// </summary>
    private float dtRefresh = 0;
    private float dtRefreshTick = 1f;

    public static AlphaTasksController Get() { return _this; }

    void Start()
    {
        _this = this;
        btnBack.onClick.AddListener(() =>
        {
            CloseWindow();
        });
    }
    public override void OnEnable()
    {
        base.OnEnable();
    }
    void OnDestroy() { _this = null; }
    /// <summary>
    /// Static, so the last chosen patch survives closing and reopening the window.
    /// </summary>
    private static string selectedPatch = "";

    public void OpenWindow()
    {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this);
        ShowPatches();
        // Falls back to the first patch entry, or to an empty string when no entries exist.
        SelectPatch(selectedPatch != "" ? selectedPatch : (patches.Count > 0 ? patches[0].patch : ""));

        TutorialController.Trigger(TutxTrigger.ALPHATASKS_OPEN);
    }
    public bool CloseWindow()
    {
        gameObject.TryHide();
        UIX.DisableCommands();
        // The result comes from removing this window from the UIX window stack.
        return UIX.RemoveWindowStack(this);
    }
    public static void RequestClose()
    {
        AlphaTasksController a = CanvasController.AlphaTasks();
        // Only closes when the window exists and is currently active.
        if (a != null) { if (a.gameObject.activeSelf) { a.CloseWindow(); } }
    }

    private void ShowPatches()
    {
        goPatchList.transform.Empty();
        MyPlayer mp = MyPlayer.Get();
        // Tasks are filtered by comparing their patch string as a System.Version against the app
        // version: with app "1.2", a task for "1.3" is hidden unless godmode is on, while "1.2" or
        // an empty patch is kept.
        System.Version v = new System.Version(Application.version);
        // Must be assigned before the entries below are created, because each entry's refresh
        // reads this list.
        PatchEntry.pAlphaTasks = mp.tasks.FindAll(t => (Client.godmode || string.IsNullOrEmpty(t.alphaTask.patch) || new System.Version(t.alphaTask.patch) <= v));
        patches.Clear();
        mp.tasks.FindAll(t => (Client.godmode || string.IsNullOrEmpty(t.alphaTask.patch) || new System.Version(t.alphaTask.patch) <= v)).
            ForEach(t =>
            {
                string patch = t.alphaTask.patch;
                // Tasks without a patch get no entry, and each patch gets one entry even when many
                // tasks share it.
                if (patch == "" || patch == null || patches.Exists(x => x.IsPatch(patch))) { return; }
                GameObject g = UIX.Add("Prefabs/UI/AlphaTasks/PatchEntry", true, goPatchList);
                PatchEntry e = g.GetComponent<PatchEntry>();
                e.SetPatch(patch);
                patches.Add(e);
            });
    }
    private void ShowTasks(string patch = null)
    {
        goListTasks.transform.Empty();
        MyPlayer mp = MyPlayer.Get();
        rTokens.RequestRefresh(0);
        mp.tasks.FindAll(t => t.IsPatch(patch)).ForEach(ShowTask);

        RequestTranslate();
    }
    public void SelectPatch(string patch)
    {
        selectedPatch = patch;
        ShowTasks(patch);
        patches.ForEach(p =>
        {
            p.SetSelected(patch);
        });
    }
    private void ShowTask(PlayerAlphaTask pTask)
    {
        GameObject g = UIX.Add("Prefabs/UI/AlphaTasks/AlphaTaskItem", true, goListTasks);
        AlphaTaskItem a = g.GetComponent<AlphaTaskItem>();
        a.SetPlayerTask(pTask);
    }

    public override void Update()
    {
        base.Update();
        dtRefresh += Time.deltaTime;
        // About once per second, toggling the layout group and forcing a rebuild re-lays out the
        // lists.
        if (dtRefresh > dtRefreshTick)
        {
            dtRefresh = 0f;

            vertLGroup.enabled = false;
            vertLGroup.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.transform as RectTransform);
        }
    }

    GameObject IClosableWindow.gameObject => gameObject;
}

public class PatchEntry : StereoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI txtPatch;
    [SerializeField] private TMPro.TextMeshProUGUI txtProgress;
    [SerializeField] private GameObject goSelector;
    [SerializeField] private ClickPointer pointer;

    public string patch;
    public bool selected;
    public static List<PlayerAlphaTask> pAlphaTasks;

    private void Awake()
    {
        pointer.SetOnClick(() =>
        {
            AlphaTasksController.Get().SelectPatch(patch);
        });
    }

    /// <summary>
    /// A null value matches every entry, so SetSelected(null) highlights all of them.
    /// </summary>
    public bool IsPatch(string value) { return value == null || patch == value; }
    public void SetPatch(string value)
    {
        patch = value;
        RequestRefresh();
    }
    public void SetSelected(string value)
    {
        selected = IsPatch(value);
        RequestRefresh();
    }
    /// <summary>
    /// Sums rewards only over tasks whose patch equals this entry's: rewards 10 (done) and 5 (not
    /// done) display "10 / 15".
    /// </summary>
    protected override void OnRefreshRequested(List<int> types)
    {
        // A null patch shows a fallback label instead.
        txtPatch.text = patch != null ? patch : "Outros";
        int doneReward = 0; int totalReward = 0;
        int doneTasks = 0; int totalTasks = 0;
        pAlphaTasks.ForEach(p =>
        {
            if (p.alphaTask.patch == patch)
            {
                int r = p.alphaTask.reward;
                if (p.completed) { doneReward += r; ++doneTasks; }
                totalReward += r; ++totalTasks;
            }

        });
        txtProgress.text = string.Format("{0} / {1}", doneReward, totalReward);
        goSelector.SetActive(selected);
    }
}
