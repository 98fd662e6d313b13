/*
 * Controls which input action maps are active in a Unity scene. It builds one input-actions
 * object, keeps an always-on mouse binding that swaps the cursor texture, and switches action maps
 * through a stack of modes. SetMode turns every map off, turns on those for the chosen mode and
 * pushes it. UnsetMode pops only when that mode is on top, then re-applies the new top. Other code
 * reaches the single instance through Get or GetWait.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Controls : MonoBehaviour
{
    [SerializeField] public Texture2D cursorDefault;
    [SerializeField] public Texture2D cursorClicking;
    public ActionsInput actionsInput;

    private static Controls _this;
    public static Controls Get() { return _this; }
    /// <summary>
    /// Polls every 50 ms until Start assigns the instance, and keeps waiting if no Controls ever
    /// starts.
    /// </summary>
    public static async System.Threading.Tasks.Task<Controls> GetWait()
    {
        while (_this == null)
            await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromMilliseconds(50));
        return _this;
    }
    void Start()
    {
        actionsInput = new ActionsInput();
        actionsInput.Enable();
        DisableAll();
        SetupAlwaysOn();
        // Assigned last, so GetWait callers never receive an instance whose actions are not yet
        // built.
        _this = this;
    }
    void OnDestroy()
    {
        _this = null;
        actionsInput?.Disable();
    }
    void SetupAlwaysOn()
    {
        actionsInput.ALWAYS.LeftMouseDown.performed += (ev) => {
            SetCursorClicking(true);
        };

        actionsInput.ALWAYS.LeftMouseDown.canceled += (ev) => {
            SetCursorClicking(false);
        };
    }
    void SetCursorClicking(bool flag)
    {
        Cursor.SetCursor(flag ? cursorClicking : cursorDefault, Vector2.zero, CursorMode.Auto);
    }
    public void DisableAll(System.Action callback = null)
    {
        actionsInput.Battle.Disable();
        actionsInput.UI.Disable();
        actionsInput.Chat.Disable();
        actionsInput.Grid.Disable();
        actionsInput.Map.Disable();
        actionsInput.Player.Disable();
        actionsInput.NPCTalk.Disable();
        actionsInput.TutoWASD.Disable();
        if (callback != null)
            callback();
    }
    /// <summary>
    /// History of applied modes, where the last entry is the current one; the same mode may appear
    /// more than once.
    /// </summary>
    List<ControlsMode> stackMode = new List<ControlsMode>();
    public void SetMode(ControlsMode mode, bool addStack = true)
    {
        Debug.LogWarning($"Controls.SetMode({mode}, {addStack})");
        DisableAll();
        if (mode == ControlsMode.CHAT)
            actionsInput.Chat.Enable();
        if (mode == ControlsMode.MAP)
        {
            actionsInput.Grid.Enable();
            actionsInput.Map.Enable();
            actionsInput.Player.Enable();
        }
        if (mode == ControlsMode.BATTLE)
        {
            actionsInput.Grid.Enable();
            actionsInput.Battle.Enable();
        }
        if (mode == ControlsMode.UI)
            actionsInput.UI.Enable();
        if (mode == ControlsMode.NPCTALK)
            actionsInput.NPCTalk.Enable();
        if (mode == ControlsMode.TUTO_WASD)
            actionsInput.TutoWASD.Enable();
        // SUSPENDED enables no map, so after DisableAll only ALWAYS, which DisableAll leaves on,
        // still responds.
        if (mode == ControlsMode.SUSPENDED)
            actionsInput.UI.Disable();

        if (addStack)
        {
            stackMode.Add(mode);
            Debug.LogWarning("STACKMODE: " + string.Join(", ", stackMode));
        }
    }

    /// <summary>
    /// Throws if the stack is empty; UnsetMode and ResetLastMode check the count before calling it.
    /// </summary>
    public ControlsMode GetLastMode()
    {
        return stackMode[stackMode.Count - 1];
    }
    public void UnsetMode(ControlsMode mode)
    {
        Debug.LogWarning($"UnsetMode() {mode} (stackMode.count = {stackMode.Count})");
        if (stackMode.Count == 0)
            return;
        // A mode that is not on top stays in place: with stack [MAP, UI], UnsetMode(MAP) changes
        // nothing.
        if (GetLastMode() == mode)
        {
            stackMode.RemoveAt(stackMode.Count - 1);
            Debug.LogWarning("STACKMODE: " + string.Join(", ", stackMode));
            ResetLastMode();
        }
    }
    public static void Suspend()
    {
        Controls.Get().SetMode(ControlsMode.SUSPENDED);
    }
    public static void Release()
    {
        Controls.Get().UnsetMode(ControlsMode.SUSPENDED);
    }
    void ResetLastMode()
    {
        Debug.LogWarning("ResetLastMode()");
        if (stackMode.Count == 0)
            return;
        var last = GetLastMode();
        // addStack is false so that re-applying the new top does not push it a second time.
        SetMode(last, false);
    }
    void Update()
    {
        MyPlayer.Get()?.CheckDiretionals();
    }
}
