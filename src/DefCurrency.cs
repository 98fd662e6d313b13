/*
 * Table and row type for a currency, identified by code, with its localized name.
 */
using UnityEngine;
using TMPro;
using System;

public class DBCurrency : DBGeneric<DefCurrency> { }
[Serializable()]
public class DefCurrency : DefGeneric
{
    public int id;
    public string code;
    public string name_ptbr;
    public string name_enus;

    public string name => GameData.LG(name_ptbr, name_enus);
}
