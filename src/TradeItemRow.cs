/*
 * Displays one offered item as a row. SetItem stores the row id, item and amount and pushes the
 * item and quantity into the icon. The refresh handler writes the item's name into the text.
 * Amount changes go through SetAmount, which also updates the icon quantity.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class TradeItemRow : StereoBehaviour
{
    [SerializeField] public ItemIcon itemIcon;
    [SerializeField] TextMeshProUGUI txtItem;
    Item item;
    int _id;
    int _amount;

    public override string GetLogKey()
    {
        return "TradeItemRow";
    }
    void Start()
    {

    }

    //
    // SET
    //

    public void SetItem(int id, Item item, int amount)
    {
        _id = id;
        this.item = item;
        itemIcon.SetItem(item);
        SetAmount(amount);
        ExecRefresh();
    }

    //
    // GET
    //

    public bool IsId(int id)
    {
        return _id == id;
    }

    /// <summary>
    /// Adds a signed step to the current amount; 4 with -1 becomes 3.
    /// </summary>
    public void OffsetAmount(int value) {
        SetAmount(_amount + value);
    }
    
    public void SetAmount(int value)
    {
        _amount = value;
        itemIcon.SetQty(value);
        RequestRefresh();
    }

    public int amount { get { return _amount; } }
    public int id { get { return _id; } }

    //
    // REFRESH
    //

    protected override void OnRefreshRequested(List<int> types)
    {
        Log("OnRefreshRequested() " + string.Join(", ", types ));
        // Without an item set, the name text is left as it is.
        if (item == null) return;
        item.SetNameTo(txtItem);
    }
}
