/*
 * One option in a radio group. Clicks on its pointer call the callback its block set. SetChecked
 * marks it only when the given value equals radiovalue, and the next refresh shows or hides the
 * check mark.
 */
using UnityEngine;
using System;

public class RadioButtonPart : StereoBehaviour
{
    [SerializeField] public int radiovalue;
    [SerializeField] ClickPointer pointer;
    [SerializeField] GameObject goCheckRadio;

    System.Action onClick;
    bool isChecked;

    public override string GetLogKey()
    {
        return "RadioButtonPart";
    }

    void Awake()
    {
        pointer.SetOnClick(OnClickButton);
    }

    public void SetOnClick(Action callback)
    {
        onClick = callback;
    }

    public void SetChecked(int value)
    {
        isChecked = (value == radiovalue);
        RequestRefresh();
    }

    protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
    {
        goCheckRadio.SetActive(isChecked);
    }

    void OnClickButton()
    {
        // Clicks before SetOnClick has run do nothing.
        onClick?.Invoke();
    }
}
