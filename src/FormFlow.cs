/*
 * Treats a serialized list of TMP input fields as one form. Tab and Shift+Tab move focus along the
 * list order, Escape clears the focus state, and Enter submits from the focused field. Gaining
 * focus sets the Controls CHAT mode and losing it unsets that mode. Only one submission runs at a
 * time: a failed result refocuses the field and lifts the block, but after success the block stays
 * until Unblock is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

class FormFlow : MonoBehaviour
{

    [SerializeField]
    List<TMP_InputField> inputs = new List<TMP_InputField>();

    TMP_InputField lastFocus;
    TMP_InputField blocked;
    bool isFocused;

    Func<Task<bool>> onSubmit;

    private void Awake()
    {
        inputs.ForEach(input =>
        {
            input.onSubmit.AddListener((value) =>
            {
                // Remembers the submitting field so GetFocus can fall back to it once no field
                // reports focus.
                lastFocus = input;
            });
            input.onSelect.AddListener((call) =>
            {
                SetFocused(input, true);
            });
            input.onDeselect.AddListener((call) =>
            {
                SetFocused(input, false);
            });
        });
    }

    private void OnEnable()
    {
    }

    private void Start()
    {

    }

    private void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    private void SetFocused(TMP_InputField input, bool flag)
    {
        // One flag covers the whole form, so repeated select or deselect events do not set or
        // unset the mode twice.
        if (flag == this.isFocused)
        {
            return;
        }
        this.isFocused = flag;
        if (this.isFocused)
        {
            EnableCommands();
        }
        else
        {
            DisableCommands();
        }
    }

    public void EnableCommands()
    {
        Controls.Get().SetMode(ControlsMode.CHAT);
    }

    public void DisableCommands()
    {
        Controls.Get().UnsetMode(ControlsMode.CHAT);
    }

    /// <summary>
    /// Next pressing enter to submit task is made
    /// </summary>
    public void SetSubmit(Func<Task<bool>> onSubmit)
    {
        this.onSubmit = onSubmit;
    }

    TMP_InputField GetFocus()
    {
        foreach (var input in inputs)
        {
            if (input.isFocused)
            {
                return input;
            }
        }
        // May be null if no field has been submitted yet.
        return lastFocus;
    }

    public void Focus(TMP_InputField input)
    {
        input.Select();
        input.ActivateInputField();
        SetFocused(input, true);
    }

    private async void Submit(TMP_InputField input)
    {
        if (input == null)
        {
            return;
        }
        // A pending or successful submission blocks further Enter presses until Unblock is called.
        if (blocked != null)
        {
            return;
        }
        blocked = input;
        // onSubmit must be set through SetSubmit before Enter is pressed, because it is invoked
        // without a check.
        bool success = await this.onSubmit();
        if (!success)
        {
            Focus(blocked);
            blocked = null;
        }
    }

    public void Unblock()
    {
        blocked = null;
    }

    void Update()
    {
        if (Keyboard.current.tabKey.wasPressedThisFrame)
        {
            TMP_InputField tm = GetFocus();
            // Holding Shift steps backwards; nothing wraps past the first or last field.
            int shift = Keyboard.current.shiftKey.isPressed ? -1 : 1;
            if (tm)
            {
                int next = inputs.IndexOf(tm) + shift;
                if (next >= 0 && next < inputs.Count)
                {
                    Focus(inputs[next]);
                }
            }
        }

        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // This only clears the flag and the CHAT mode; the input field itself is not
            // deselected.
            SetFocused(null, false);
        }

        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TMP_InputField input = GetFocus();
            Submit(input);
        }
    }

}
