/*
 * Lists the player's units as icon prefabs under goList, each with an HP slider. Pointer events on
 * an icon go through private relays to callbacks set with SetOnMouse and SetOnClick. The relays
 * read the fields when an event fires, so the callbacks can be set before or after SetUnits.
 * SetOrder sorts the icons and reorders them on screen, SetStat switches every slider to another
 * resource, and a click also makes that icon the only selected one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitList : MonoBehaviour
{
    [SerializeField]
    private GameObject goList = null;
    [SerializeField]
    private GameObject prefabUnitEntry = null;

    /// <summary>
    /// Holds the same list object as MyPlayer's units; assigning it does not copy the list.
    /// </summary>
    public List<PlayerUnit> units = new List<PlayerUnit>();

    public List<UnitIcon> unitIcons = new List<UnitIcon>();

    private System.Action<PlayerUnit> onMouseOverUnit;
    private System.Action<PlayerUnit> onClickUnit;
    private System.Action onMouseOutUnit;

    public void Empty()
    {
        // Clears the icons and destroys their objects, but leaves units untouched until the next
        // SetUnits.
        goList.Empty();
        unitIcons.Clear();
    }

    public void SetUnits()
    {
        Empty();
        units = MyPlayer.Get().units;
        foreach (var unit in units) SetUnit(unit);
    }

    public void SetOnMouse(System.Action<PlayerUnit> actionover, System.Action actionout)
    {
        onMouseOverUnit = actionover;
        onMouseOutUnit = actionout;
    }

    public void SetOnClick(System.Action<PlayerUnit> action)
    {
        onClickUnit = action;
    }

    void SetUnit(PlayerUnit pUnit)
    {

        UnitIcon icon = UIX.Add("Prefabs/UI/Units/UnitIcon", true, goList).Unclone().GetComponent<UnitIcon>();
        CompletePointer pointer = icon.pointer;
        pointer.triggerExitOnClick = false;
        pointer.SetOnMouseEnter(() => OnMouseOverUnit(pUnit));
        pointer.SetOnMouseExit(() => OnMouseOutUnit());
        pointer.SetOnClick(() => OnClickUnit(pUnit));
        icon.SetUnit(pUnit);
        icon.ResetSlider();
        icon.AddSlider(UnitResource.HP);

        unitIcons.Add(icon);
    }

    public void SetOrder(UnitResource stat, GenericOrdering order)
    {
        // comp flips the sign for descending order. For example, with HP 10 against 20 the compare
        // gives -1, and DESC turns it into 1, so the unit with 20 HP comes first.
        int comp = order == GenericOrdering.DESC ? -1 : 1;
        unitIcons?.Sort((iconA, iconB) => {
            PlayerUnit pa = iconA.pUnit;
            PlayerUnit pb = iconB.pUnit;
            // Unit id is the default key. It is used when order is NONE, which sorts ascending
            // because only DESC flips the sign, and also when the stat matches none of the four
            // branches.
            float a = pa.core.id;
            float b = pb.core.id;
            if (order != GenericOrdering.NONE)
            {
                if (stat == UnitResource.HP)
                {
                    a = pa.HP;
                    b = pb.HP;
                }
                if (stat == UnitResource.MP)
                {
                    a = pa.MP;
                    b = pb.MP;
                }
                if (stat == UnitResource.AP)
                {
                    a = pa.AP;
                    b = pb.AP;
                }
                if (stat == UnitResource.EXP)
                {
                    // The EXP option sorts by prlevel.
                    a = pa.prlevel;
                    b = pb.prlevel;
                }
            }
            return a.CompareTo(b) * comp;
        });

        // After the list is sorted, each icon's sibling index is set to its position, so the
        // layout shows the new order.
        int i = 0;
        unitIcons.ForEach((uIcon) =>
        {
            uIcon.transform.SetSiblingIndex(i);
            i++;
        });
    }

    public void SetStat(UnitResource stat)
    {
        unitIcons.ForEach((uIcon) =>
        {
            uIcon.SetSlider(stat);
        });
    }

    void OnMouseOverUnit(PlayerUnit pUnit)
    {
        onMouseOverUnit?.Invoke(pUnit);
    }

    void OnMouseOutUnit()
    {
        onMouseOutUnit?.Invoke();
    }

    void OnClickUnit(PlayerUnit pUnit)
    {
        // Selection is exclusive: every icon is updated, and only the clicked unit's icon ends up
        // selected.
        unitIcons.ForEach((uIcon) =>
        {
            uIcon.SetSelected(uIcon.pUnit == pUnit);
        });
        onClickUnit?.Invoke(pUnit);
    }
}
