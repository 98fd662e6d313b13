/*
 * Table and row type for a dungeon, identified by code, with its localized name.
 */
using UnityEngine;
using TMPro;
using System;

public class DBDungeon : DBGeneric<DefDungeon> { }
[Serializable()]
public class DefDungeon : DefGeneric
{
    public int id;
    public string code;
    public string name_ptbr;
    public string name_enus;

    public string name => GameData.LG(name_ptbr, name_enus);

}
