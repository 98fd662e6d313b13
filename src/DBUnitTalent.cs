/*
 * Declares the unit talent table, whose rows add cost, ranks, a stat value and display flags to
 * DefGenericNamed.
 */
using System;
using UnityEngine;

public class DBUnitTalent : DBGeneric<DefUnitTalent>
{

}

[Serializable]
public class DefUnitTalent : DefGenericNamed
{
    public int id;
    public int cost;
    public int ranks;
    public float value;
    public Stat stat;
    public bool arrow;
    public bool percent;
    public string icon2;
}
