/*
 * Drives one filter button: a click writes its filter into the shared variable passed in through
 * SetVariable, and a selected button draws its icon larger.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ItemFilterEntry : StereoBehaviour
{
    [SerializeField]
    public ItemFilterFilter filter;

    [SerializeField]
    Transform iconTransform;
    [SerializeField]
    Button button;

    bool selected = false;

    MutableVar<ItemFilterFilter> mvar;

    void Awake()
    {
        button.onClick.AddListener(OnButtonClick);
    }

    public bool SetSelectedIf(ItemFilterFilter value)
    {
        SetSelected(value == filter);

        return selected;
    }

    public void SetSelected(bool flag)
    {
        selected = flag;

        RequestRefresh();
    }

    public void SetVariable(MutableVar<ItemFilterFilter> variable)
    {
        mvar = variable;
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        // Selected icons are drawn at 0.6 scale and unselected ones at 0.3, with depth kept at 1.
        float value = selected ? 0.6f : 0.3f;
        iconTransform.localScale = new Vector3(value, value, 1f);
    }

    void OnButtonClick()
    {
        // Clicks that arrive before SetVariable has been called are ignored.
        if (mvar != null)
            mvar.Set(filter, true);
    }
}
