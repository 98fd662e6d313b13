using UnityEngine;
using System;

/// <summary>
/// Integer item effect keyed by atr, e.g. TELEPORT with a map id as value.
/// </summary>
public class DBItemEffect : DBGeneric<DefItemEffect> { }
[Serializable()]
public class DefItemEffect : DefGeneric
{
    public int id;
    public int item_id;
    public string atr;
    public int value;
}
