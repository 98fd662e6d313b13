// Engine stand-in: the Input System (keyboard, mouse, actions); a test driver presses keys with Keyboard.Press/Release
// and moves the pointer with Pointer.MoveTo.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {

/// <summary>
/// Holds only some of Unity's keys and has no None member, so the numbers of these members differ
/// from Unity's Key.
/// </summary>
public enum Key {
    Space, Enter, Tab, Escape, LeftShift, UpArrow, DownArrow, LeftArrow, RightArrow,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
}

public abstract class InputControl {
    internal string name { get; set; }
    public override string ToString() => name;
}

public abstract class InputControl<TValue> : InputControl {
    public abstract TValue ReadValue();
}

public class Vector2Control : InputControl<Vector2> {
    internal Vector2 value;
    public override Vector2 ReadValue() => value;
}

public abstract class InputDevice {
    internal readonly Dictionary<string, ButtonControl> buttons = new Dictionary<string, ButtonControl>();

    internal T Button<T>(string name) where T : ButtonControl, new() {
        var b = new T { name = name };
        buttons[name] = b;
        return b;
    }
}

public class Keyboard : InputDevice {
    /// <summary>
    /// Unity leaves current null until such a device is added; here a keyboard exists from the
    /// start, and Mouse.current works the same way.
    /// </summary>
    public static Keyboard current { get; internal set; } = new Keyboard();
    readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

    public Keyboard() {
        foreach (Key k in Enum.GetValues(typeof(Key))) {
            string s = k.ToString();
            // LeftShift gets the name shift and also serves as shiftKey; in Unity, leftShift and
            // shift are separate controls, and shift covers either shift key.
            s = k == Key.LeftShift ? "shift" : s.StartsWith("Digit") ? s.Substring(5) : char.ToLowerInvariant(s[0]) + s.Substring(1);
            keys[k] = Button<KeyControl>(s);
        }
    }

    public KeyControl enterKey => keys[Key.Enter];
    public KeyControl escapeKey => keys[Key.Escape];
    public KeyControl shiftKey => keys[Key.LeftShift];
    public KeyControl tabKey => keys[Key.Tab];
    public KeyControl digit0Key => keys[Key.Digit0];
    public KeyControl digit1Key => keys[Key.Digit1];
    public KeyControl digit2Key => keys[Key.Digit2];
    public KeyControl digit3Key => keys[Key.Digit3];
    public KeyControl digit4Key => keys[Key.Digit4];
    public KeyControl digit5Key => keys[Key.Digit5];
    public KeyControl digit6Key => keys[Key.Digit6];
    public KeyControl digit7Key => keys[Key.Digit7];
    public KeyControl digit8Key => keys[Key.Digit8];
    public KeyControl digit9Key => keys[Key.Digit9];

    // Stand-in only: the key goes down (or up) at the start of the next frame.
    public void Press(Key key) => keys[key].Press();
    public void Release(Key key) => keys[key].Release();
}

public class Pointer : InputDevice {
    public Vector2Control position { get; } = new Vector2Control { name = "position" };
    // The UI object under the pointer: EventSystem.RaycastAll hits it and the objects above it.
    internal GameObject over;

    // Stand-in only: the pointer moves to a screen position, over that UI object (null: over none).
    public void MoveTo(Vector2 position, GameObject over = null) {
        this.position.value = position;
        this.over = over;
    }
}

public class Mouse : Pointer {
    public static Mouse current { get; internal set; } = new Mouse();
    public ButtonControl leftButton { get; }
    public ButtonControl rightButton { get; }

    public Mouse() {
        leftButton = Button<ButtonControl>("leftButton");
        rightButton = Button<ButtonControl>("rightButton");
    }
}

public class InputActionMap {
    readonly List<InputAction> actions = new List<InputAction>();
    internal string name { get; }
    public InputActionMap(string name) { this.name = name; }

    public bool enabled => actions.Any(a => a.enabled);

    public InputAction AddAction(string name, string binding = null) {
        var action = new InputAction(name);
        if (binding != null) action.AddBinding(binding);
        actions.Add(action);
        return action;
    }

    /// <summary>
    /// Matches names only, ignoring case; unlike Unity, it accepts no action IDs and no map/action
    /// paths.
    /// </summary>
    public InputAction FindAction(string actionNameOrId) => actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
    public void Enable() => actions.ForEach(a => a.Enable());
    public void Disable() => actions.ForEach(a => a.Disable());
}

public class InputAction {
    public struct CallbackContext {
        public InputControl control { get; internal set; }
    }

    internal readonly List<string> bindings = new List<string>();
    internal string name { get; }
    public bool enabled { get; private set; }
    public event Action<CallbackContext> started;
    public event Action<CallbackContext> performed;
    public event Action<CallbackContext> canceled;

    public InputAction(string name) { this.name = name; }

    // Paths like "<Keyboard>/escape", "<Keyboard>/a", "<Keyboard>/1", "<Mouse>/leftButton".
    public void AddBinding(string path) => bindings.Add(path);

    public void Enable() {
        if (enabled) return;
        enabled = true;
        InputState.actions.Add(this);
    }

    public void Disable() {
        // Unlike Unity, disabling an action that is in progress raises no canceled callback here.
        enabled = false;
        InputState.actions.Remove(this);
    }

    internal bool Binds(InputControl control) {
        // Any button that is not a key counts as a mouse button, and paths must match exactly, so
        // Unity forms such as <Pointer>/press or wildcards never bind here.
        string device = control is KeyControl ? "<Keyboard>/" : "<Mouse>/";
        return bindings.Any(b => string.Equals(b, device + control.name, StringComparison.OrdinalIgnoreCase));
    }

    internal void Raise(InputControl control, bool down) {
        var ctx = new CallbackContext { control = control };
        try {
            if (down) {
                started?.Invoke(ctx);
                performed?.Invoke(ctx);
            } else {
                canceled?.Invoke(ctx);
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }
}

// Applies the presses and releases asked for since the last frame, raising the enabled actions.
internal static class InputState {
    internal static readonly List<InputAction> actions = new List<InputAction>();
    internal static readonly List<(ButtonControl, bool)> queue = new List<(ButtonControl, bool)>();
    static readonly List<ButtonControl> changed = new List<ButtonControl>();

    internal static void Update() {
        TMPro.TMP_InputField.activatedThisFrame = false;
        foreach (ButtonControl b in changed) b.pressedThisFrame = b.releasedThisFrame = false;
        changed.Clear();
        var events = queue.ToArray();
        queue.Clear();
        foreach (var (button, down) in events) {
            if (button.isPressed == down) continue;
            button.isPressed = down;
            if (down) button.pressedThisFrame = true;
            else button.releasedThisFrame = true;
            changed.Add(button);
            if (down && button == Mouse.current.leftButton) TMPro.TMP_InputField.OnPress(Mouse.current.over);
            foreach (InputAction action in actions.ToArray())
                if (action.enabled && action.Binds(button)) action.Raise(button, down);
        }
    }

    // After the frame's Update: Enter submits the focused input field, Escape cancels it.
    internal static void UpdateInputField() {
        Keyboard k = Keyboard.current;
        TMPro.TMP_InputField.OnKeys(k.enterKey.wasPressedThisFrame, k.escapeKey.wasPressedThisFrame);
    }

    internal static void Reset() {
        actions.Clear();
        queue.Clear();
        changed.Clear();
        Keyboard.current = new Keyboard();
        Mouse.current = new Mouse();
        // A pointer no one moved rests in the middle of the screen.
        Mouse.current.MoveTo(new Vector2(Screen.width / 2f, Screen.height / 2f));
        TMPro.TMP_InputField.focused = null;
    }
}

}

namespace UnityEngine.InputSystem.Controls {

public class ButtonControl : InputControl<float> {
    internal bool pressedThisFrame, releasedThisFrame;
    public bool isPressed { get; internal set; }
    public bool wasPressedThisFrame => pressedThisFrame;
    public override float ReadValue() => isPressed ? 1 : 0;

    // Stand-in only: goes down (or up) at the start of the next frame.
    public void Press() => InputState.queue.Add((this, true));
    public void Release() => InputState.queue.Add((this, false));
}

public class KeyControl : ButtonControl { }

}
