/*
 * Represents one selectable entry that carries a serialized value of type T. The lowercased string
 * form of that value becomes a code used for the tooltip and for loading the icon sprite from
 * imgPath. Clicks are forwarded to whatever action the owner set, and selection doubles the icon's
 * scale. Changes to the code or to selection request a refresh instead of updating visuals
 * directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GenericToggleEntry<T> : StereoBehaviour
{
    [SerializeField]
    private SimpleTooltipHandler ttHandler;
    [SerializeField]
    private ClickPointer clickPointer;
    [SerializeField]
    private Image imgIcon;

    [SerializeField]
    private T entryType;
    [SerializeField]
    private string imgPath;

    private string code;

    private System.Action onClick;
    private bool selected;


    public override string GetLogKey()
    {
        return "StatFilterEntry";
    }


    private void Awake()
    {
        clickPointer.SetOnClick(OnClickPointer);
        SetCode(entryType.ToString().ToLower());
        SetSelected(false);
    }

    private void SetCode(string value)
    {
        code = value;
        RequestRefresh();
    }

    public void SetOnClick(System.Action action)
    {
        onClick = action;
    }

    public void SetSelected(bool value)
    {
        selected = value;
        RequestRefresh();
    }

    public T stat
    {
        get
        {
            return entryType;
        }
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        // Refresh does nothing until Awake has set a non-empty code, so refreshes requested before
        // that leave the visuals untouched.
        if (code == null || code == "")
        {
            return;
        }
        if (ttHandler != null)
        {
            ttHandler.SetCode(code);
        }
        if (imgIcon != null)
        {
            // The sprite path is imgPath, a slash and the code, so an entry value STR under
            // "Icons" loads "Icons/str".
            imgIcon.sprite = UIX.LoadSprite(imgPath + "/" + code);
            // Selected icons render at scale 2 and unselected ones at 1, with z kept at 1.
            float scale = (selected ? 2f : 1f);
            imgIcon.transform.localScale = new Vector3(scale, scale, 1);
        }
    }

    private void OnClickPointer()
    {
        // Clicks that arrive before SetOnClick has been called are ignored.
        onClick?.Invoke();
    }

}
