/*
 * Shows one talent of a unit: a stat icon with an optional up or down modifier, a cost label, a
 * tooltip, and up to five rank steps filled for the ranks invested. SetUnit and SetTalent both
 * call RefreshPoints, which reads the invested rank, builds the tooltip text and requests a
 * refresh of type 1. Only refresh type 1 redraws the icon, cost text and rank bar. Left and right
 * clicks go to the talents controller to add or remove a rank.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TalentIcon : StereoBehaviour
{

    [SerializeField] private Image imgIcon;
    [SerializeField] private Image imgMod;
    [SerializeField] private GameObject goIcon;
    [SerializeField] private GameObject goCost;
    [SerializeField] private TMP_Text txtCost;
    [SerializeField] private ClickPointer pointer;
    [SerializeField] private SimpleTooltipHandler tthandler;
    [SerializeField] private List<TalentRankStep> steps = new();

    public DefUnitTalent config;
    
    private PlayerUnit pUnit;
    private int invested;
    private Color color;

    //
    // Control
    //
    public override string GetLogKey()
    {
        // Falls back to placeholders while the unit or config is still unset.
        string job = pUnit != null ? pUnit.job.name : "JOB?";
        string stat = config != null ? config.stat.ToString() : "STAT?";
        return job + "/" + stat;
    }

    //
    // Unity
    //
    void Start()
    {
        verbose = false;

        pointer.SetOnClick(TryAdd, false);
        pointer.SetOnRightClick(TryRemove);
    }

    //
    // Public
    //
    public void SetUnit(PlayerUnit unit)
    {
        pUnit = unit;
        RefreshPoints();
    }

    public void SetTalent(PlayerUnit unit, DefUnitTalent tconfig)
    {
        pUnit = unit;
        config = tconfig;
        RefreshPoints();
    }

    //
    // Control
    //
    public void RefreshPoints()
    {
        // pUnit is dereferenced right after this check, so a config must always come with a unit.
        if (config == null) return;

        invested = pUnit.GetTalentCurrentRank(config.id);

        // Colors
        color = invested > 0 ? Color.white : UIX.colorQuestDisabled;

        // Tooltip
        string stat = config.stat.ToString().ToLower();
        string val = config.value.ToString();
        // Negative values already carry their own minus sign from ToString, so only positive
        // values get a sign prefix.
        string sign = config.value > 0 ? "+" : "";
        if (config.percent)
        {
            val += "%";
        }
        string title = "$" + stat;
        string what = (sign + val).WrapColor(UIX.colorQuestEnabled);
        // current shows the total effect. For example, value 2 as a percent with 3 invested gives
        // "+6%", and value -5 with none invested gives "-0".
        string current = sign;
        if (config.value < 0 && invested == 0)
        {
            current = "-";
        }
        current += (config.value * invested);
        if (config.percent)
        {
            current += "%";
        }

        Color colorCur = invested == 0 ? UIX.colorQuestDisabled : UIX.colorPositiveBright;
        current = (" (" + current.WrapColor(colorCur) + ")").Translate();
        // The title, per-rank value and current total are joined with '@' after the translation
        // key and translated as one string.
        string message = "$tt_talent_description@" + title + "@" + what  + "@" + current;
        message = message.Translate();

        tthandler.SetMessage(message, "");
        tthandler.SetAligment(TMPro.HorizontalAlignmentOptions.Center);
        tthandler.Reshow();

        // Type 1 is the only refresh type OnRefreshRequested acts on.
        RequestRefresh(1);
    }

    //
    // Refresh
    //
    protected override void OnRefreshRequested(List<int> types)
    {
        if (config == null) return;

        if (types.Contains(1))
        {
            RefreshIcon();
            RefreshRankText();
            RefreshRankBar();
        }
    }

    private void RefreshIcon()
    {
        if (config == null) return;
        // A "MAX_" prefix is stripped, so a stat named MAX_X uses the icon for X.
        imgIcon.sprite = UIX.StatIcon(config.stat.ToString().Replace("MAX_", ""));
        imgIcon.color = color;
        imgMod.gameObject.SetActive(config.arrow);
        if (config.arrow)
        {
            imgMod.color = color;
            imgMod.sprite = UIX.StatModifier(config.value > 0 ? "up" : "down");
        }
    }

    public void RefreshRankText()
    {
        if (config == null) return;

        int cost = pUnit.GetTalentUpCost(config);
        // A negative cost marks the talent as fully learned.
        if(cost < 0)
        {
            txtCost.text = "$talent_learned".Translate();
            txtCost.color = UIX.colorRankLearned;
        }
        else
        {
            string plurals = cost == 1 ? "" : "s";
            txtCost.text = cost + " " + ("$point_ponto" + plurals).Translate();
            // The cost is shown in the available colour when talent_points cover it, and in the
            // negative colour otherwise.
            txtCost.color = cost <= pUnit.talent_points ? UIX.colorRankAvailable : UIX.colorNegativeBright;
        }
        Log(txtCost.text);
    }

    private void RefreshRankBar()
    {
        if (config == null) return;
        // The loop is fixed at five, so steps needs at least five entries. With ranks 3 and
        // invested 2, steps 0 to 2 are shown and steps 0 and 1 are filled.
        for (int rankIx = 0; rankIx < 5; rankIx++)
        {
            bool avail = rankIx < config.ranks;
            TalentRankStep step = steps[rankIx];
            step.Toggle(avail);

            if (avail)
            {
                bool fillFlag = rankIx < invested;
                step.Fill(fillFlag);
            }

        }
    }

    // Control
    public void TryAdd()
    {
        // Checks on whether a rank can be added or removed are left to the controller.
        UnitTalentsController.Get().TryAddTalent(this);
    }

    public void TryRemove()
    {
        UnitTalentsController.Get().TryRemoveTalent(this);
    }
}
