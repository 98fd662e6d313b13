/*
 * Table and row type for a client text string, identified by code, with one value per language.
 */
using UnityEngine;

public class DBClientString : DBGeneric<DefClientString> { }
[System.Serializable()]
public class DefClientString : DefGeneric
{
    public int id;
    public string code;
    public string value_ptbr;
    public string value_enus;
}
