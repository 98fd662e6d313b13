/*
 * Keeps one selected value of type T among a list of entry components, where each entry reports
 * its own value when clicked. Awake routes every entry's click to OnClickStat and makes each
 * change to mValue request a refresh. The refresh then marks as selected only the entries whose
 * value equals the current one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GenericToggle<T, K> : StereoBehaviour where K : GenericToggleEntry<T>
{


    [SerializeField]
    private List<K> stats = new List<K>();

    public MutableVar<T> mValue = new MutableVar<T>();

    [SerializeField]
    private T devaultValue;
    [SerializeField]
    private bool allowUnset;

    public override string GetLogKey()
    {
        return "StatFilter";
    }

    private void Awake()
    {
        stats.ForEach(st => {
            st.SetOnClick(() => {
                OnClickStat(st.stat);
            });
        });
        mValue.OnChange(() => { RequestRefresh(); });
        // The change handler is registered before this initial set, so if the set raises a change,
        // the entries get their first refresh from it.
        mValue.Set(devaultValue);
    }

    public T stat
    {
        get
        {
            return mValue.Get();
        }
    }


    protected override void OnRefreshRequested(List<int> types)
    {
        stats.ForEach(st => {
            st.SetSelected(EqualityComparer<T>.Default.Equals(st.stat, stat));
        });
    }

    private void OnClickStat(T clicked)
    {
        // Clicking the value that is already selected reverts to the default only when allowUnset
        // is true. Otherwise the same value is simply set again.
        if (stat.Equals(clicked) && allowUnset)
        {
            clicked = devaultValue;
        }
        mValue.Set(clicked);
    }



}
