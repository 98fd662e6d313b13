/*
 * Closes the IClosableWindow found on the assigned object when clicked, doing nothing if no object
 * is assigned or it has no such component.
 */
using System.Collections.Generic;
using UnityEngine;

public class BtnClose : StereoBehaviour
{
    [SerializeField] private ClickPointer clickPointer;
    [SerializeField] private GameObject closableWindow;

    public override string GetLogKey()
    {
        return "BtnClose";
    }

    private void Awake()
    {
        clickPointer.SetOnClick(OnButtonClick);
    }

    protected override void OnRefreshRequested(List<int> types)
    {
    }

    private void OnButtonClick()
    {
        if (closableWindow == null) { return; }
        IClosableWindow window = closableWindow.GetComponent(typeof(IClosableWindow)) as IClosableWindow;
        if (window == null) { return; }

        window.CloseWindow();
    }

}
