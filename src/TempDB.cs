/*
 * Tracks entries created with temporary negative ids until real ids are supplied. RegisterEntry
 * draws an unused id, stores the entry and writes the id into it through SetId. ResolveEntry later
 * writes the real id and forgets the temporary one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region tempdb

public class TempDB
{
    Dictionary<int, TempeableEntry> temps = new Dictionary<int, TempeableEntry>();
    System.Random tempRandom = new System.Random();

    /// <summary>
    /// Draws from -199999 to -100000 and redraws while the id is in use. The id is not reserved
    /// here, so RegisterEntry stores it right away.
    /// </summary>
    private int GenerateTempId()
    {
        int id = 0;
        while (id == 0)
        {
            int tempId = tempRandom.Next(100000, 200000) * -1;
            if (!temps.ContainsKey(tempId))
            {
                id = tempId;
            }
        }
        return id;
    }

    public int RegisterEntry(TempeableEntry entry)
    {
        Debug.Log($"RegisterEntry() entry={entry}");

        int id = this.GenerateTempId();

        temps[id] = entry;
        entry.SetId(id);

        Debug.Log($"TEMP ENTRY REGISTERED ... {id} : {entry.GetName()}");

        return id;
    }
    public void ResolveEntries(Dictionary<int, int> resolvedIds)
    {
        Debug.Log("ResolveEntries() " + resolvedIds);
        if (resolvedIds == null)
        {
            return;
        }
        foreach (var entry in resolvedIds)
        {
            int temp_id = entry.Key;
            int real_id = entry.Value;
            this.ResolveEntry(temp_id, real_id);
        }
    }
    /// <summary>
    /// An unknown or already resolved temp id is only logged, leaving every entry unchanged.
    /// </summary>
    public void ResolveEntry(int temp_id, int real_id)
    {
        Debug.Log($"ResolveEntry() temp_id={temp_id} real_id={real_id}");

        if (temps.TryGetValue(temp_id, out var entry))
        {
            entry.SetId(real_id);

            Debug.Log($"TEMP ENTRY RESOLVED ... {temp_id} : {entry.GetName()} : {real_id}");
            temps.Remove(temp_id);
        }
        else
        {
            Debug.Log($"FAILED TO RESOLVE ENTRY ... {temp_id} : {real_id}");
        }
    }
}

#endregion
