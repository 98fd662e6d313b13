/*
 * Defines card effect rows and the card_rank rows that change cards and effects per rank. Effect
 * rows can pick their icon, expose per-attribute weights by name, and build cached ranked copies.
 * A ranked copy applies only the rank rows whose card_effect_id matches this effect.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System;

public class DBCardEffect : DBGeneric<DefCardEffect> { }
[Serializable()]
public class DefCardEffect : DefGeneric
{
    public int id;
    public int card_id;
    public string effect;
    public string effect_cond;
    public string effect_sub;
    public string effect_type;
    public string exec_on;
    public string exec_target;
    public int duration;
    public string duration_tick;
    public int exec_chance;
    public float base_value;
    public bool stop_flow;
    public float pr_weapon;
    public float pr_level;
    public float pr_vit;
    public float pr_sta;
    public float pr_wis;
    public float pr_str;
    public float pr_dex;
    public float pr_int;
    public float pr_spr;
    public float pr_move;
    public float pr_armor;
    public float pr_source;
    public bool check_angle;
    public bool check_dodges;
    public bool check_elements;
    public bool hit_living;
    public bool hit_dead;
    public bool always_hit;
    public int team_only;

    /// <summary>
    /// Both images are hidden first, and UIX.SetIconMod is left to set them from the chosen code.
    /// </summary>
    public void SetIconTo(Image imgIcon, Image imgMod)
    {
        imgIcon.gameObject.SetActive(false);
        imgMod.gameObject.SetActive(false);

        var split = effect.Split(':');
        var dataName = split[0];
        var dataValue = split.Length >= 2 ? split[1] : "";
        var code = effect;
        // For effect "stat:str" with effect_type "BUFF" the code becomes "str:BUFF". A non-empty
        // effect_sub overrides both forms.
        if (dataName == "stat" || dataName == "element")
            code = dataValue + ":" + effect_type;
        if (effect_sub != null && effect_sub != "")
            code = effect_sub;

        UIX.SetIconMod(code, imgIcon, imgMod);
    }

    Dictionary<string, DefCardEffect> rankedVersions = new Dictionary<string, DefCardEffect>();

    public DefCardEffect GetRankedVersion(UnitTag? unitTag, int rank)
    {
        DefCardEffect ranked;
        string key = string.Format("{0}-{1}-{2}-{3}", id, effect, unitTag, rank);
        if (!rankedVersions.TryGetValue(key, out ranked))
        {
            ranked = this.Clone<DefCardEffect>();
            // Matches rows by the parent card_id and this effect's id, limited to ranks up to the
            // requested one and to the given unit tag or no tag.
            var rankRows = Client.DB.card_rank.FindAll(x =>
                (x.card_id == card_id) && (x.rank <= rank)
                && (x.unit == unitTag || x.unit == null)
                && (x.card_effect_id == id)
            );

            // Applied rank by rank from 1 upward, so changes from a higher rank land after those
            // from lower ranks.
            for(int i = 1; i <= rank; i++)
            {
                rankRows.FindAll(x => x.rank == i && x.card_effect_id == id).ForEach(cr =>
                {
                    ranked.ChangeValue(cr.field_name, cr.method, cr.value);
                });
            }

            rankedVersions.Add(key, ranked);
        }

        return ranked;
    }

    /// <summary>
    /// Returns the weight field named by atr. Any other name, "source" among them, returns 0.
    /// </summary>
    public float GetPr(string atr)
    {
        switch(atr)
        {
            case "weapon": return pr_weapon;
            case "level": return pr_level;
            case "vit": return pr_vit;
            case "sta": return pr_sta;
            case "wis": return pr_wis;
            case "str": return pr_str;
            case "dex": return pr_dex;
            case "int": return pr_int;
            case "spr": return pr_spr;
            case "move": return pr_move;
            case "armor": return pr_armor;
            default: return 0;
        }

    }
    public EffectType type; 
    public CoreElement element;
    public int value;
    public SummonQuality summon_quality;
    public int summon_level;
    public int summon_limit;
    public int summon_max_rank;
    public PlayerUnit summon;
    public bool active;

    /// <summary>
    /// True for effects written as "summon:&lt;...&gt;".
    /// </summary>
    public bool isSummon => effect.StartsWith("summon:");
}

public class DBCardRank : DBGeneric<DefCardRank> { }
[Serializable()]
public class DefCardRank : DefGeneric
{
    public int id;
    public int card_id;
    public int rank;
    public int card_effect_id;
    public string field_name;
    public UnitTag? unit;
    public GenericDataChangeType field_type;
    public GenericDataChangeMethod method;
    public string value;
}
