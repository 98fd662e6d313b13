// Engine stand-in: TextMesh Pro texts, dropdown and input field.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {

public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4 }

public class TMP_Text : Graphic {
    [SerializeField] private string m_text = "";
    public float fontSize = 36;
    public HorizontalAlignmentOptions horizontalAlignment = HorizontalAlignmentOptions.Left;
    public virtual string text { get { Alive(); return m_text; } set { Alive(); m_text = value; } }
    public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_Dropdown : Selectable {
    public class OptionData {
        public string text;
    }
    public class DropdownEvent : UnityEvent<int> { }

    [SerializeField] private int m_Value;
    public List<OptionData> options = new List<OptionData>();
    public DropdownEvent onValueChanged { get; } = new DropdownEvent();

    public int value {
        get => m_Value;
        set {
            if (value == m_Value) return;
            m_Value = value;
            onValueChanged.Invoke(value);
        }
    }

    public void ClearOptions() => options.Clear();
    public void RefreshShownValue() { }
}

public class TMP_InputField : Selectable {
    public class SubmitEvent : UnityEvent<string> { }
    public class OnChangeEvent : UnityEvent<string> { }
    public class SelectionEvent : UnityEvent<string> { }
    public class TextSelectionEvent : UnityEvent<string, int, int> { }

    // The field that has the keyboard: Enter submits it, Escape cancels it.
    internal static TMP_InputField focused;
    // A field activated during a frame takes keys from the next frame on, as in the engine.
    internal static bool activatedThisFrame;
    [SerializeField] private string m_Text = "";
    public SubmitEvent onSubmit { get; } = new SubmitEvent();
    public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
    public SelectionEvent onSelect { get; } = new SelectionEvent();
    public SelectionEvent onDeselect { get; } = new SelectionEvent();
    public TextSelectionEvent onTextSelection { get; } = new TextSelectionEvent();
    public bool wasCanceled { get; private set; }
    public bool isFocused => focused == this && !destroyed;

    public string text {
        get => m_Text;
        set {
            value ??= "";
            if (value == m_Text) return;
            m_Text = value;
            onValueChanged.Invoke(value);
        }
    }

    public void ActivateInputField() {
        if (focused == this) return;
        TMP_InputField previous = focused;
        focused = this;
        activatedThisFrame = true;
        wasCanceled = false;
        if (previous != null) previous.onDeselect.Invoke(previous.text);
        onSelect.Invoke(m_Text);
    }

    public void OnPointerClick(PointerEventData eventData) => ActivateInputField();

    // A press on something else (over: what the pointer is over) deselects the focused field.
    internal static void OnPress(GameObject over) {
        TMP_InputField input = focused;
        if (input == null || input.destroyed) return;
        for (Transform t = over != null ? over.transform : null; t != null; t = t.parent) if (t == input.transform) return;
        focused = null;
        input.onDeselect.Invoke(input.text);
    }

    internal static void OnKeys(bool enter, bool escape) {
        TMP_InputField input = focused;
        if (input == null || input.destroyed || activatedThisFrame) return;
        if (escape) {
            input.wasCanceled = true;
            focused = null;
        } else if (enter) {
            focused = null;
            input.onSubmit.Invoke(input.text);
        }
    }
}

}
