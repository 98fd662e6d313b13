/*
 * DBGeneric is a ScriptableObject holding a versioned list of rows, and NullStrings forwards to
 * every row. DefGenericNamed adds localized name and description. Its comparison and equality both
 * use the name in the current language, so sort order and matches change with the language.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class DBGeneric<T> : ScriptableObject where T : DefGeneric 
{
    public string version;
    public List<T> rows = new List<T>();

    public void NullStrings()
    {
        rows.ForEach(row => row.NullStrings());
    }
}

[Serializable()]
public class DefGenericNamed : DefGeneric, IComparable<DefGenericNamed>, IEquatable<DefGenericNamed>
{
    public string name_ptbr;
    public string name_enus;
    public string description_ptbr;
    public string description_enus;

    public string name => GameData.LG(name_ptbr, name_enus);
    public string description => GameData.LG(description_ptbr, description_enus);

    public int CompareTo(DefGenericNamed other)
    {
        return this.name.CompareTo(other.name);
    }

    public bool Equals(DefGenericNamed other)
    {
        return this.name.Equals(other.name);
    }
}
