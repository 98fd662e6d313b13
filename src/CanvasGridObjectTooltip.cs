using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hover text over a grid object: a plain text, a monster group's units or a resource's loot.
/// </summary>
public class CanvasGridObjectTooltip : CanvasObject
{
    [SerializeField]
    private GameObject goList;

    public void SetText(string value)
    {
        txtName.text = Translator.Translate(value);
    }

    /// <summary>
    /// One entry per unit, rebuilt on every call.
    /// </summary>
    public void SetUnitList(List<DefMapMonsterUnit> list)
    {
        txtName.text = "";
        goList.Empty();
        foreach (var u in list)
        {
            var go = UIX.Add("Prefabs/UI/Canvas/SpriteTooltipEntry", true, goList);
            go.GetComponent<SpriteTooltipEntry>().SetMonsterUnit(u);
        }
    }

    /// <summary>
    /// The label, when given, goes above the loot lines, e.g. "Copper Ore x1-3".
    /// </summary>
    public void SetResourceLootList(List<DefResourceLoot> list, string label)
    {
        var lines = list.ConvertAll(loot => string.Format("{0} x{1}-{2}", Translator.Translate(loot.item.core.name), loot.qt_min, loot.qt_max));
        if (label != null)
        {
            lines.Insert(0, label);
        }
        txtName.text = string.Join("\n", lines);
    }

    public void Show()
    {
        gameObject.TryForceShow();
    }

    public void Hide()
    {
        gameObject.TryHide();
    }
}
