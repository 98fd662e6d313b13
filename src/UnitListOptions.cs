/*
 * Connects the stat and order toggles to a UnitList. A change in either toggle reads both current
 * values, switches the sliders to the stat, and then sorts by that stat and order.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitListOptions : MonoBehaviour
{

    [SerializeField]
    private StatToggle statToggle = null;
    [SerializeField]
    private OrderToggle orderToggle = null;
    [SerializeField]
    private UnitList uList = null;

    public void Awake()
    {
        statToggle.mValue.OnChange(UpdateList);
        orderToggle.mValue.OnChange(UpdateList);
    }

    private void UpdateList()
    {
        // With no list assigned, toggle changes are ignored.
        if (uList == null) return;

        var order = orderToggle.mValue.Get();
        var stat = statToggle.mValue.Get();

        uList.SetStat(stat);
        uList.SetOrder(stat, order);
    }
}
