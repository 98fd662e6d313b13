/*
 * Base UI behaviour that combines several services: showing and hiding through a CanvasGroup's
 * alpha, activating linked objects along with this one, a refresh cycle that subclasses implement
 * in OnRefreshRequested, deferred translation, logging and pooling flags. Update drives both
 * refresh and translation, so subclasses that override Update or OnEnable must call the base
 * versions. Refresh requests collect type codes. A request made while idle calls
 * OnRefreshRequested at once, and the next Update delivers the collected types again; a change in
 * screen size also triggers it. Attached MutableVars request a refresh when they change and stop
 * listening when the object is disabled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class StereoBehaviour : MonoBehaviour {
    [SerializeField] internal CanvasGroup cg;

    //------------------------------------------------------------------------------
    //REFRESH
    //------------------------------------------------------------------------------
    internal bool needRefresh;
    internal bool refreshing;

    /// <summary>
    /// Enabling requests a refresh of type -1 and marks translation as needed. A missing
    /// CanvasGroup is only reported here; EnforceCanvasGroup finds or adds one later.
    /// </summary>
    internal virtual void OnEnable() {
        OnEnableTranslate();
        OnEnableRefresh();
        if (cg == null) Debug.LogError(gameObject.name + " missing CanvasGroup");
    }

    internal virtual void OnDisable() {
        OnDisableRefresh();
    }

    internal virtual void OnDestroy() {
        // Linked objects are destroyed along with this one.
        activedWith.ForEach(go => Destroy(go));
    }

    //Enable/disable
    private List<GameObject> activedWith = new List<GameObject>();

    public void SetActive(bool flag) {
        // Returns early when the state is unchanged, so linked objects are toggled only when this
        // object's own state changes.
        if (flag == gameObject.activeSelf) return;
        activedWith.ForEach(go => go.SetActive(flag));
        gameObject.SetActive(flag);
    }

    /// <summary>
    /// Puts this object at index and its linked objects right after it, then returns the next free
    /// index. For example, index 2 with two linked objects gives 2, 3 and 4, and returns 5.
    /// </summary>
    public int SetSibIndex(int index) {
        gameObject.transform.SetSiblingIndex(index);
        index++;
        activedWith.ForEach(go => {
            go.transform.SetSiblingIndex(index);
            index++;
        });
        return index;
    }

    public void AttachActive(GameObject go) {
        if (!activedWith.Contains(go))
            activedWith.Add(go);
    }

    //------------------------------------------------------------------------------
    //Show/hide
    //------------------------------------------------------------------------------
    public void ForceShowNormal() {
        ForceShow(0.3f);
    }

    public void ForceShow(float duration) {
        // Always fades in starting from fully transparent.
        EnforceCanvasGroup().alpha = 0;
        FadeTo(1, duration);
    }

    public void SetAlpha(float alpha) {
        EnforceCanvasGroup().alpha = alpha;
        // An alpha of 0 deactivates the object; any other alpha activates it.
        SetActive(!alpha.Equals(0));
    }

    public Task FadeTo(float to, float duration = -1) {
        // A fade to full opacity first activates the object and sets alpha to 0, so it always
        // starts from transparent.
        if (to == 1) {
            SetActive(true);
            EnforceCanvasGroup().alpha = 0;
        }
        // A negative duration picks UIX's fade-in or fade-out duration, based on whether alpha
        // must rise or fall.
        if (duration < 0)
            duration = GetAlpha() < to ? UIX.fadeInDuration : UIX.fadeOutDuration;
        // Stops any running fade first so that two fades never act on this object at once.
        UIX.StopFading(gameObject);
        return UIX.FadeFromTo(gameObject, -1, to, duration);
    }

    public float GetAlpha() {
        return EnforceCanvasGroup().alpha;
    }

    /// <summary>
    /// Cancels any pending HideAfter timer. Returns null rather than a Task when the object is
    /// already inactive, so callers that await it must check for null.
    /// </summary>
    public Task TryHide(float duration = 0.1f) {
        UIX.StopFading(gameObject);
        if (hideTick != null) hideTick.Cancel();
        if (!gameObject.activeSelf) return null;
        return FadeTo(0, duration);
    }

    //---
    private Tick hideTick;

    public void HideAfter(float wait, float duration = 0.1f, bool stopOnTutorials = false) {
        // The wait is in seconds and is floored to milliseconds, so 1.5 becomes 1500.
        this.hideTick = Tick.SetTimer(gameObject, Mathf.FloorToInt(wait * 1000), () => {
            this.Log("HideAfter - TRY HIDE()");
            TryHide(duration);
        }, stopOnTutorials);
    }

    //------------------------------------------------------------------------------
    //Helpers
    //------------------------------------------------------------------------------
    private CanvasGroup EnforceCanvasGroup() {
        // Uses the assigned field first, then an existing component, and adds a new one only when
        // neither exists.
        if (cg == null) gameObject.TryGetComponent(out cg);
        if (cg == null) cg = gameObject.AddComponent<CanvasGroup>();
        return cg;
    }

    //------------------------------------------------------------------------------
    //REFRESH
    //------------------------------------------------------------------------------
    //Screen size check
    private int sWidth = -1;

    private int sHeight = -1;

    //Refresh flagging
    private void OnEnableRefresh() {
        RequestRefresh(-1);
    }

    /// <summary>
    /// Disabling stops and forgets every attached variable. Variables must be attached again after
    /// re-enabling if they should keep triggering refreshes.
    /// </summary>
    private void OnDisableRefresh() {
        refreshing = false;
        refreshVars.ForEach(mvar => {
            if (mvar == null) return;
            mvar.StopListening();
        });
        refreshVars.Clear();
    }

    /// <summary>
    /// For example, RequestRefresh(2) while idle adds 2 and calls OnRefreshRequested at once with
    /// that list. A RequestRefresh(3) before the next frame only adds 3, because refreshing is
    /// still true. Update then delivers both types and resets the flags.
    /// </summary>
    internal void RequestRefresh(int type = 0) {
        requestedTypes.Include(type);
        if (!refreshing) {
            refreshing = true;
            OnRefreshRequested(requestedTypes);
        }
        needRefresh = true;
    }

    /// <summary>
    /// Calls the handler at once with only this type, leaving the collected list and the flags
    /// unchanged.
    /// </summary>
    internal void ExecRefresh(int type = 0) {
        OnRefreshRequested(new List<int> { type });
    }

    //Refreshable  MutableVars
    private List<MutableVar<object>> refreshVars = new List<MutableVar<object>>();

    internal void AttachRefreshVar<T>(MutableVar<T> mvar, int type = 0) {
        refreshVars.Add(mvar as MutableVar<object>);
        mvar.OnChange(() => RequestRefresh(type));
    }

    //Refreshed types
    private List<int> requestedTypes = new List<int>();

    /// <summary>
    /// OnEnable and Update both lead here, so every subclass has to override this.
    /// </summary>
    protected virtual void OnRefreshRequested(List<int> types) {
        //this must be overwritten
        throw new System.NotImplementedException("The implementation for OnRefreshRequested must be provided in the implementation of the child class.");
    }

    //Refresh loop
    private void UpdateRefresh() {
        //screen size flag
        if (Screen.width != sWidth || Screen.height != sHeight) {
            sWidth = Screen.width;
            sHeight = Screen.height;
            needRefresh = true;
        }
        //Refresh
        if (needRefresh) {
            needRefresh = false;
            refreshing = false;
            // A fresh list is swapped in before the call, so requests made during the callback go
            // into the next cycle.
            List<int> refreshTypes = requestedTypes;
            requestedTypes = new List<int>();
            OnRefreshRequested(refreshTypes);
        }
    }

    //------------------------------------------------------------------------------
    //DEBUGGING
    //------------------------------------------------------------------------------
    public bool verbose = true;

    public virtual string GetLogKey() {
        return "LOGX";
    }

    public void Log(string text) {
        // Logging is on by default and can be turned off per object.
        if (!verbose) return;
        Debug.Log($"[{GetLogKey()}.{gameObject.name}] {text}");
    }

    public void LogBar() {
        Log("========================================");
    }

    //------------------------------------------------------------------------------
    //POOLING
    //------------------------------------------------------------------------------
    public bool poolable => _poolable;
    private bool _poolable = true;

    /// <summary>
    /// Marking the object poolable deactivates it, and clearing the mark activates it.
    /// </summary>
    public void SetPoolable(bool flag) {
        _poolable = flag;
        SetActive(!flag);
    }

    /// <summary>
    /// Sets the GameObject's state directly, bypassing SetActive, so linked objects are left
    /// unchanged.
    /// </summary>
    public void ShowUsed() {
        gameObject.SetActive(beingUsed);
    }

    private bool beingUsed = false;

    public void SetInUse(bool flag) {
        beingUsed = flag;
    }

    public bool inUse => beingUsed;

    //------------------------------------------------------------------------------
    //TRANSLATION STUFF
    //------------------------------------------------------------------------------
    private bool needTranslate;

    private void OnEnableTranslate() {
        this.needTranslate = true;
    }

    internal void RequestTranslate() {
        this.needTranslate = true;
    }

    private void UpdateTranslate() {
        // The translation waits until the client string table exists and has entries, then runs
        // once.
        if (!needTranslate) return;
        if (Client.DB?.client_string == null) return;
        if (Client.DB.client_string.Count == 0) return;
        needTranslate = false;
        Translator.Translate(gameObject, true);
    }

    internal string TT(string value) {
        return Translator.Translate(value);
    }



    /// <summary>
    /// Refresh runs before translation on each frame.
    /// </summary>
    public virtual void Update() {
        UpdateRefresh();
        UpdateTranslate();
    }
}
