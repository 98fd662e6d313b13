using UnityEngine;
using System;

/// <summary>
/// Float stat bonus of an item keyed by atr.
/// </summary>
public class DBItemStat : DBGeneric<DefItemStat> { }
[Serializable()]
public class DefItemStat : DefGeneric
{
    public int id;
    public int item_id;
    public string atr;
    public float value;
}
