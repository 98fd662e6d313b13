/*
 * Shows a compact unit icon with its sprite, short name and level, temporary buffs, a selection
 * border and a hover highlight, plus a slider that can cycle through tracked values. Callers
 * register resources or stats through SetSlider and AddSlider, and RefreshSlider draws the current
 * entry. Update advances to the next entry every dtSliderDuration seconds through GoNextSlider. A
 * positive forced maximum for a resource or stat replaces the unit's own maximum and switches the
 * slider to showing the current value.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnitIcon : MonoBehaviour
{
    [SerializeField]
    public CompletePointer pointer;
    [SerializeField]
    private Image imgSprite;
    [SerializeField]
    private TextMeshProUGUI txtName;
    [SerializeField]
    private SliderControlller slider;
    [SerializeField]
    private GameObject goBuffs;
    [SerializeField]
    private GameObject goBgHover;
    [SerializeField]
    private GameObject goBorderSelected;

    public PlayerUnit pUnit;

    /// <summary>
    /// Resources and stats live in separate lists that share one indexSlider. ResetSlider clears
    /// only the resources and their forced maxima.
    /// </summary>
    private List<UnitResource> resources = new List<UnitResource>();
    private List<Stat> stats = new List<Stat>();

    private Dictionary<UnitResource, int> forcedResource = new Dictionary<UnitResource, int>();
    private Dictionary<Stat, int> forcedStat = new Dictionary<Stat, int>();


    /// <summary>
    /// Counts the seconds since the last slider switch, and dtSliderDuration sets the period.
    /// </summary>
    private float dtSlider = 0;
    private float dtSliderDuration = 1;
    private int indexSlider;

    private void Awake()
    {
        // Hovering fades the background to full opacity, and leaving fades it back to half.
        pointer.SetOnMouseEnter(() => {
            goBgHover.FadeTo(1f, 0.1f);
        });
        pointer.SetOnMouseExit(() => {
            goBgHover.FadeTo(0.5f, 0.05f);
        });

    }

    public void SetUnit(PlayerUnit pUnit)
    {
        this.pUnit = pUnit;
        var tokens = pUnit.name.Split(' ');
        // Only the first space-separated word of the name is shown, so "Red Knight" at level 5
        // becomes "Red (5)".
        txtName.text = $"{tokens[0]} ({pUnit.core.level})";
        imgSprite.sprite = UIX.LoadSprite("Sprites/" + pUnit.image);

        // The slider stays hidden until RefreshSlider finds a nonzero value.
        slider.gameObject.SetActive(false);

        bool hasBuffs = pUnit.tempBuffs.Count > 0;
        goBuffs.SetActive(hasBuffs);
        if (hasBuffs)
        {
            goBuffs.transform.Empty();
            // This sorts the unit's own tempBuffs list in place, putting food buffs first.
            // List.Sort is unstable, so the order within each group is not preserved.
            pUnit.tempBuffs.Sort((TempBuff a, TempBuff b) =>
            {
                int varA = a.item.subtype == ItemSubType.FOOD ? 1 : 2;
                int varB = b.item.subtype == ItemSubType.FOOD ? 1 : 2;
                return varA - varB;
            });
            pUnit.tempBuffs.ForEach(tBuff =>
            {
                UIX.Add("Prefabs/UI/Units/BuffEntry", true, goBuffs).GetComponent<BuffEntry>().SetBuff(tBuff);
            });
        }

    }

    public void SetSelected(bool flag)
    {
        goBorderSelected.SetActive(flag);
    }

    public void ResetSlider()
    {
        resources.Clear();
        forcedResource.Clear();
    }

    public void SetSlider(UnitResource resource)
    {
        ResetSlider();
        AddSlider(resource);
    }

    public void AddSlider(UnitResource resource, int max = -1)
    {
        resources.Add(resource);
        // A max of zero or below means the unit's own maximum is used. The indexer replaces any
        // earlier forced max for the same resource.
        forcedResource[resource] = max;

        // Adding an entry restarts the cycle at the first entry and resets the timer to zero.
        dtSlider = 0;
        indexSlider = 0;
        RefreshSlider();
    }

    public void AddSlider(Stat stat, int forceMaxValue = -1)
    {

        stats.Add(stat);
        forcedStat[stat] = forceMaxValue;

        dtSlider = 0;
        indexSlider = 0;
        RefreshSlider();
    }

    private void GoNextSlider () {
        // Cycling advances only through resources. When only stats are registered, indexSlider
        // stays 0 and the first stat is shown.
        if (resources.Count == 0) {
            return;
        }        
        indexSlider++;
        if (indexSlider >= resources.Count) {
            indexSlider = 0;
        }
        RefreshSlider();
    }

    public void RefreshSlider()
    {
        int valueNow = 0;
        int valueMax = 0;
        bool hasForcedMax = false;
        Color sliderColor = Color.white;

        // The resource values are set first. If any stats are registered, they overwrite those
        // values using indexSlider modulo the stat count; for example, with 3 resources and 2
        // stats at index 2, stat 0 is shown.
        if (resources.Count != 0) {
            UnitResource resource = resources[indexSlider];
            sliderColor = UIX.colorResources[resource];        
            valueNow = pUnit.GetResource(resource);
            // A missing entry leaves forcedValue at 0, which the check below treats as not forced.
            hasForcedMax = forcedResource.TryGetValue(resource, out int forcedValue);
            if (forcedValue <= 0) {
                hasForcedMax = false;
            }
            valueMax = (hasForcedMax ? forcedValue : pUnit.GetResource(resource, true));
        }

        if (stats.Count != 0) {
            Stat stat = stats[indexSlider % stats.Count];
            sliderColor = UIX.colorMenuFaded;
            valueNow = pUnit.GetStat(stat);
            hasForcedMax = forcedStat.TryGetValue(stat, out int forcedValue);
            if (forcedValue <= 0) {
                hasForcedMax = false;
            }
            // For stats, the unforced maximum is the value itself, so the bar reads full.
            valueMax = (hasForcedMax ? forcedValue : valueNow);
        }

        // When both values are zero nothing is drawn, and the slider keeps its previous state,
        // which after SetUnit is hidden.
        if (valueNow == 0 && valueMax == 0)
        {
            return;
        }

        slider.gameObject.SetActive(true);

        slider.SetValue(valueNow, valueMax, false, false);
        slider.SetColor(sliderColor);
        // A forced maximum switches the slider to showing the current value, and otherwise it uses
        // the partial display.
        if (hasForcedMax)
        {
            slider.ShowCurrent();
            return;
        }
        slider.ShowPartial();
        return;

    }

    private void Update()
    {
        dtSlider += Time.deltaTime;
        // Once the period has elapsed, the timer resets and the slider moves to the next resource.
        if (dtSlider >= dtSliderDuration)
        {
            dtSlider = 0;
            GoNextSlider();
        }
    }

}
