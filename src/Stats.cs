/*
 * A float-valued dictionary of stats that converts attribute strings to Stat values and back
 * through memoizing caches. Writes made through Include or Increase notify the registered
 * callbacks and the attached PlayerUnit; writes made directly through the indexer do not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Stats : Dictionary<Stat,float>
{
    
    private PlayerUnit attachedUnit;

    public static Stat FromAtr(string atr)
    {

        // Null or empty input returns NONE without touching the cache.
        if(atr==null || atr == "")
        {
            return Stat.NONE;
            
        }

        Stat val;

        if(!cachedAtr.TryGetValue(atr, out val))
        {
            try
            {
                // Upper-casing makes the match case-insensitive, so "atr_x" is parsed as "X".
                if (!Enum.TryParse(atr.ToUpper().Replace("ATR_",""), out val))
                {
                    val = Stat.NONE;
                }
            }
            catch (Exception e)
            {
                Debug.Log("Stat.FromAtr(" + atr + ")");
                Debug.LogError(e);
                val = Stat.NONE;
            }

            // Failed lookups are cached as NONE as well, so each string is parsed at most once.
            cachedAtr[atr] = val;
        }

        return val;
    }

    


    private static Dictionary<string, Stat> cachedAtr = new Dictionary<string, Stat>();

    public static string FromStat(Stat stat)
    {

        string val;

        if (!cachedFromStat.TryGetValue(stat, out val))
        {
            // GetName returns null for an undefined value, and that null is cached.
            val = Enum.GetName(typeof(Stat), stat);

            cachedFromStat[stat] = val;
            
        }

        return val;
    }

    private static Dictionary<Stat, string> cachedFromStat = new Dictionary<Stat, string>();


    public float Get(Stat stat, float defvalue = 0)
    {
        float val;

        if (this.TryGetValue(stat, out val) == false)
        {
            return defvalue;
        }

        return val;
    }
    
    public void Include(Stat stat, float value)
    {
        this[stat] = value;
        Changed();
    }

    public void Increase(Stat stat, float value)
    {
        // An absent stat counts as 0, so the first Increase stores the value itself.
        this[stat] = Get(stat) + value;
        Changed();
    }

    private List<Action> onChanges = new List<Action>();
    public void OnChange(Action act)
    {
        onChanges.Add(act);
    }

    public void AppendUnit(PlayerUnit pUnit)
    {
        attachedUnit = pUnit;
        // The unit is notified right away so it can react to the current values.
        attachedUnit?.OnAnyStatChanged();
    }

    private void Changed()
    {
        onChanges.ForEach(act => act?.Invoke());
        attachedUnit?.OnAnyStatChanged();
    }
}
