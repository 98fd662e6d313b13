/*
 * Turns one card effect definition into the numbers and text shown during a battle for a given
 * caster and target. UpdateData runs the pipeline in a fixed order: hit chance first, then the
 * fixed summon unit, then the effect value, the stat formula, and finally the translated
 * description and formula strings. Later steps read fields that earlier steps wrote, such as
 * hitChance, overflow, value, valueText and valueFormula. The is/affects properties classify the
 * effect by the prefix or suffix of data.effect, and both the maths and the text branch on them.
 * CanHit, CanAppearWith and the UI helpers at the end use only the definition and the unit state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// script auxiliar para facilitar info dos efeitos durante o jogo
// algumas vezes válido sem a carta
public class CardEffect
{
    /// <summary>
    /// Optional. When it is null, GenerateDescriptions returns at once and leaves description and
    /// formula as they were.
    /// </summary>
    public Card card;

    // infos do data
    public DefCardEffect data;

    // infos do jogo
    public PlayerUnit caster;
    public PlayerUnit target;
    /// <summary>
    /// Set by CalculateSummon only for a summon with a single job id. For a random summon it stays
    /// as it was.
    /// </summary>
    public PlayerUnit summon; //null para aleatorio

    // infos auxiliares
    public float hitChance;
    /// <summary>
    /// Shown as "N%". It is left empty when nothing can change the chance, or when the effect
    /// always hits.
    /// </summary>
    public string chanceText;
    public Color chanceColor;
    /// <summary>
    /// The final rounded power after stat bonuses and the per-buff/per-debuff count multiplier. Its
    /// sign follows data.value.
    /// </summary>
    public int value;
    /// <summary>
    /// Extra steps gained from a hit chance over 100. It is only computed for effects that turn
    /// overflow into more duration or more value.
    /// </summary>
    public int overflow;
    public string valueText;
    public string valueFormula;
    public string description;
    public string formula;
    /// <summary>
    /// False when the team filter rules out the current target. SetAlpha then dims the effect.
    /// </summary>
    public bool active = true;

    /// <summary>
    /// Maps the effect's damage type to a translation key. Indexing it with any EffectType not
    /// listed here throws KeyNotFoundException.
    /// </summary>
    private Dictionary<EffectType, string> effectTypes = new()
    {
        { EffectType.NONE    , "$fx_neutral" },
        { EffectType.MAGICAL , "$fx_magical" },
        { EffectType.PHYSICAL, "$fx_physical" }
    };

    /// <summary>
    /// Angle in degrees for each facing code that target.GetFacing returns. CalculateChance
    /// compares it with the caster-to-target angle.
    /// </summary>
    private Dictionary<string, float> selfAngles = new()
    {
        { "FR" , -90f },
        { "FL" ,  180f },
        { "BR" ,  0f },
        { "BL" ,  90f }
    };

    /// <summary>
    /// Call this again whenever the caster, the target or their state changes, because every
    /// derived field is rebuilt from scratch.
    /// </summary>
    public void UpdateData(PlayerUnit caster, PlayerUnit target)
    {
        this.caster = caster;
        this.target = target;

        // The order matters. CalculateValue uses hitChance to derive overflow, and
        // GenerateDescriptions reads value, overflow, valueText and valueFormula.
        CalculateChance();
        CalculateSummon();
        CalculateValue();
        GenerateFormula();
        GenerateDescriptions();

        // verificar se ta ativo atualmente
        active = true;
        // team_only 1 needs both units on the same team and 2 needs different teams. With either
        // unit missing, the effect stays active.
        if(caster != null && target != null && data.team_only != 0)
        {
            bool sameTeam = (caster.battleData.team == target.battleData.team);
            if(data.team_only == 1 && !sameTeam) active = false;
            if(data.team_only == 2 &&  sameTeam) active = false;

            // se for caster, nunca questiona
            if(caster == target) active = true;
        }
    }

    // efeitos nao condicionados
    public bool CanAppearWith(CardEffect fx2)
    {
        // An effect that stops the flow fits next to any other effect. Otherwise the two must
        // share execution chance, execution target and team filter.
        if(data.stop_flow) return true;
        if(data.exec_chance != fx2.data.exec_chance) return false;
        if(data.exec_on     != fx2.data.exec_on)     return false;
        if(data.team_only   != fx2.data.team_only)   return false;
        return true;
    }

    // verifica se este unit eh alvo valido para esse efeito
    public bool CanHit(PlayerUnit caster, PlayerUnit target)
    {
        // filtro vivo
        if(target.alive && !data.hit_living) return false;
        if(!target.alive && !data.hit_dead) return false;

        // filtro time
        if(data.team_only == 1)
        {
            // Missing battleData on both units counts as the same team, so team_only 1 passes and
            // team_only 2 rejects.
            if(caster.battleData?.team != target.battleData?.team)
                return false;
        }

        if(data.team_only == 2)
        {
            if(caster.battleData?.team == target.battleData?.team)
                return false;
        }

        return true;
    }

    public bool hasCaster    => (caster   != null);
    public bool hasTarget    => (target   != null);

    /// <summary>
    /// Mod effects and plain "move" effects are never shown, whatever data.active says.
    /// </summary>
    public bool visible      => (!isMod && !isMove && data.active);
    public bool isHeal       => (data.effect.StartsWith("heal:"));
    public bool isStat       => (data.effect.StartsWith("stat:"));
    public bool isElement    => (data.effect.StartsWith("element:"));
    public bool isDamage     => (data.effect.StartsWith("damage:"));
    public bool isMod        => (data.effect.StartsWith("mod:"));
    public bool isMove       => (data.effect == "move");
    public bool isMovish     => (data.effect.StartsWith("move"));
    public bool isSteal      => (data.effect.StartsWith("steal:"));
    public bool isHitBack    => (data.effect.StartsWith("hitback:"));
    public bool isCleanse    => (data.effect.StartsWith("cleanse"));
    public bool isSummon     => (data.isSummon);
    /// <summary>
    /// A comma in the effect string means several job ids, and one of them is picked later.
    /// CalculateSummon skips these.
    /// </summary>
    public bool isSummonRandom => (isSummon && data.effect.Contains(","));
    public bool isCard       => (data.effect.StartsWith("card:"));

    // complemento de coisas
    public bool dealsDamage  => (isDamage || isHitBack || isSteal);
    public bool dealsHealing => (isHeal   || isSteal);
    public bool affectsHP    => (data.effect.EndsWith(":hp"));
    public bool affectsMove  => (data.effect.EndsWith(":move"));
    public bool affectsProt  => (data.effect.EndsWith(":prot"));
    public bool affectsDraw  => (data.effect.EndsWith(":draw"));
    public bool affectsRedraw => (data.effect.EndsWith(":redraw"));
    public bool affectsFreeAction => (data.effect.EndsWith(":free_action"));
    public bool affectsHalfCost => (data.effect.EndsWith(":half_cost"));
    public bool affectsRecoverTop => (data.effect.EndsWith(":recover_top"));
    public bool isPerBuff    => (data.effect_sub == "per_buff");
    public bool isPerDebuff  => (data.effect_sub == "per_debuff");

    public bool isStun       => (data.effect == "stun");

    // gambiarra
    public string modifierSuffix
    {
        get
        {
            if(isPerBuff) return " $fx_buff_target";
            if(isPerDebuff) return " $fx_debuff_target";
            return "";
        }
    }

    public bool isProvoke    => (data.effect == "provoke");
    public bool isConfusion  => (data.effect == "confusion");
    public bool isPushback   => (data.effect == "pushback");

    // caracteristicas
    public bool isStatProt   => (isStat && affectsProt);
    public bool isStatMove   => (isStat && affectsMove);
    public bool isStatBasic  => (isStat && !affectsMove);
    /// <summary>
    /// Overflow lengthens stun and provoke, but adds to the amount for pushback, movement stats and
    /// cleanse.
    /// </summary>
    public bool overflowsToDuration => (
        isStun || isProvoke
    );
    public bool overflowsToValue => (
        isPushback || isStatMove || isCleanse
    );
    public bool runsOverflowLogic => (overflowsToDuration || overflowsToValue);

    /// <summary>
    /// Healing or buff effects. They skip elemental conflict in both chance and power.
    /// </summary>
    public bool isFriendly => (dealsHealing || isBuff);

    public bool affectedByConflict => _affectedByConflict();
    /// <summary>
    /// A self-cast on a zero-range card is not affected. A null card makes the first test false, so
    /// the check goes on to the friendly test.
    /// </summary>
    private bool _affectedByConflict()
    {
        // ignorar se for autoevento
        if(card?.core.range_max == 0 && hasTarget && target == caster) return false;

        // mais 1 exceção: se for efeito amigo, ignorar pode_ser_benéfico
        if(isFriendly) return false;

        return true;
    }

    public bool isDebuff        => (data.effect_type == "debuff");
    public bool isBuff          => (data.effect_type == "buff");

    /// <summary>
    /// Text after the first ':' in data.effect. It throws IndexOutOfRangeException if the string
    /// has no ':', so secondPartInt and summonIds need that separator.
    /// </summary>
    public string    secondPart    => data.effect.Split(':')[1];
    public int       secondPartInt => int.Parse(secondPart);
    /// <summary>
    /// For example, a second part of "12,15" gives [12, 15]. Non-summons return null instead of a
    /// list.
    /// </summary>
    public List<int> summonIds {
        get
        {
            if(!isSummon) return null;
            return secondPart.Split(',').ToList().ConvertAll(x => Int32.Parse(x));
        }
    }

    private void CalculateSummon()
    {
        // Builds a preview unit from the only job id. Its level is the caster's level, or 1
        // without a caster, plus summon_level, so a level 5 caster with summon_level 2 gives 7.
        if(!isSummon || isSummonRandom) return;

        var pUnit = new PackPlayerUnit
        {
            core = new DefPlayerUnit
            {
                job_id = this.summonIds[0],
                summon = true,
                summon_quality = data.summon_quality,
                level = (caster?.core.level ?? 1) + data.summon_level
            },
            growth = 2
        };

        summon = PlayerUnit.FromPackPlayerUnit(pUnit);
    }

    // recalcula dano
    private void CalculateValue()
    {
        // estado inicial
        value = data.value;
        // Reset before GetAbsBonus, which is the only place that sets overflow, so a stale value
        // cannot survive into a non-overflow effect.
        overflow = 0;

        // texto inicial
        valueText = "";

        // calcular prs e abs
        float absBonus = GetAbsBonus();
        float prBonus = GetPrBonus();
        // They combine as (value + abs + value*pr) * noob. For example, 10 with abs 2, pr 0.5 and
        // noob 1 gives 17. A result whose sign differs from data.value becomes 0, and so does any
        // bonus on a zero base, since Math.Sign(0) is 0.
        float prNoob = GetPrNoob();

        // calcular
        float beforeOverflow = ((value + absBonus + value * prBonus) * prNoob);

        // verificar se inverteu eh se virou -/+
        if(Math.Sign(value) != Math.Sign(beforeOverflow))
            beforeOverflow = 0;

        // O arredondamento é apenas uma vez
        value = Float_Extension.JSround(beforeOverflow);

        // regras pra alguns efeitos
        value *= GetCountMultiplier();

        // display de potência
        valueText = Mathf.Abs(value).ToString();

        // gambiarra: Esconder ":value" caso not visível
        if(isStun || isProvoke || isSummon || isMovish)
        {
            // These effects keep their computed value, but the number is not shown.
            valueText = "";
        }
    }


    /// <summary>
    /// Returns 1 without a target. With per_buff or per_debuff it returns the count of matching
    /// statuses on the target, so zero statuses zero the value.
    /// </summary>
    private int GetCountMultiplier()
    {
        if(!hasTarget) return 1;

        /////////////////////////////////////////////////////////////
        /// verificar parametros com +power por status no alvo
        /// OBS: alteração esperada apenas no "valueText" caso !active
        /////////////////////////////////////////////////////////////
        if(isPerBuff)
            return target.seList.Count(se => se.fx?.effect_type == "buff");

        if(isPerDebuff)
            return target.seList.Count(se => se.fx?.effect_type == "debuff");

        return 1;
    }

    /// <summary>
    /// Only damage and heal effects with a caster are scaled by the caster's GetNoobMultiplier.
    /// Every other case uses 1.
    /// </summary>
    private float GetPrNoob()
    {
        // valores de potência podem ser alterados quando tem caster
        if((isDamage || isHeal) && caster != null)
        {
            return caster?.GetNoobMultiplier() ?? 1f;
        }

        // por padrão, multiplicador de inverter = 1
        return 1f;
    }

    /// <summary>
    /// Flat bonus for HP damage: caster damage done plus target damage taken minus target
    /// protection. For example, 4 + 2 - 3 = 3, halved to 1.5 when the effect has a duration.
    /// </summary>
    private float GetAbsBonus()
    {
        // começa com absbonus 0
        float absBonus = 0f;

        // dano -bonus do alvo -protecao do caster.. qualquer coisa assim fixa
        if(isDamage && affectsHP)
        {
            // overflow auto-abaixa pra se os dois forem percent
            absBonus += GetStat(caster, Stat.DMGDONE, 0);
            absBonus += GetStat(target, Stat.DMGTAKEN, 0);
            absBonus -= GetStat(target, Stat.PROT, 0);

            // ajuste para dot? metade po
            if(data.duration != 0) absBonus *= 0.5f;
        }

        // acerto critico, perfeito e related.. qualquer coisa assim fixa
        if(runsOverflowLogic)
        {
            // Each full 100 above 1% adds one step. For example, a hitChance of 250 gives
            // floor(249/100) = 2 and 100 gives 0.
            overflow = Mathf.FloorToInt((hitChance - 1) / 100);
        }

        return absBonus;
    }

    /// <summary>
    /// Adds fractional bonuses. HP heal and damage stats are read as percentages (/100), and
    /// elemental empowerment and conflict are added as they come.
    /// </summary>
    private float GetPrBonus()
    {
        float pr = 0f;

        // porcentagens de cura feitas por "healpower"
        if(isHeal && affectsHP)
        {
            pr += GetStat(caster, Stat.BONUSHEAL, 0) / 100f;
        }

        // porcentagens de dano feitas por "damagepower"
        if(isDamage && affectsHP)
        {
            pr += GetStat(caster, Stat.BONUSDMG, 0) / 100f;
        }

        // overflow: verificar elementos
        if(data.check_elements)
        {
            // Elements only scale damage, healing, basic (non-move) stat changes and confusion.
            if(dealsDamage || dealsHealing || isStatBasic || isConfusion)
            {
                pr += caster?.GetEmpowered(data.element) ?? 0;
                if(affectedByConflict)
                {
                    pr += target?.GetConflict(data.element, isFriendly) ?? 0;
                }
            }
        }

        return pr;
    }

    /// <summary>
    /// A missing unit yields defvalue, so a caster or target may be null here.
    /// </summary>
    private float GetStat(PlayerUnit pUnit, Stat stat, float defvalue)
    {
        return pUnit?.GetStat(stat, true, false) ?? defvalue;
    }

    /// <summary>
    /// Builds a readable scaling rule such as "12 + 50% STR" from every non-zero coefficient, in a
    /// fixed order.
    /// </summary>
    private void GenerateFormula()
    {
        valueFormula = "?";
        List<string> components = new List<string>();

        if(data.base_value != 0)
        {
            components.Add(CalcBase(data.base_value).ToString("0.#"));
        }

        if(data.pr_weapon != 0)
        {
            components.Add(CalcPr(data.pr_weapon) + "% WPN");
        }

        if(data.pr_armor != 0)
        {
            components.Add(CalcPr(data.pr_armor) + "% ARM");
        }

        if(data.pr_vit != 0)
        {
            components.Add(CalcPr(data.pr_vit) + "% VIT");
        }

        if(data.pr_sta != 0)
        {
            components.Add(CalcPr(data.pr_sta) + "% STA");
        }

        if(data.pr_wis != 0)
        {
            components.Add(CalcPr(data.pr_wis) + "% WIS");
        }

        if(data.pr_str != 0)
        {
            components.Add(CalcPr(data.pr_str) + "% STR");
        }

        if(data.pr_dex != 0)
        {
            components.Add(CalcPr(data.pr_dex) + "% DEX");
        }

        if(data.pr_int != 0)
        {
            components.Add(CalcPr(data.pr_int) + "% INT");
        }

        if(data.pr_spr != 0)
        {
            components.Add(CalcPr(data.pr_spr) + "% SPR");
        }

        if(data.pr_level != 0)
        {
            components.Add(CalcPr(data.pr_level) + "% LVL");
        }

        if(data.pr_source != 0)
        {
            components.Add(CalcPr(data.pr_source) + "%");
        }

        // With no non-zero coefficient the join gives an empty string, which replaces the "?"
        // placeholder.
        valueFormula = string.Join(" + ", components);
    }

    /// <summary>
    /// Absolute value, so negative coefficients appear without a sign. Format "0.#" shows 12.0 as
    /// "12" and 12.5 as "12.5".
    /// </summary>
    private float CalcBase(float vlr, float multi = 1)
    {
        return Mathf.Abs(vlr * multi);
    }

    /// <summary>
    /// Turns a fraction into a whole percent by truncation. For example, 0.5 becomes 50 and 0.257
    /// becomes 25.
    /// </summary>
    private int CalcPr(float vlr, float multi = 100)
    {
        return (int)Mathf.Abs(vlr * multi);
    }

    // gambiarra pra gerar descricao dos efeitos
    private void GenerateDescriptions()
    {
        // Without a card the effect has no range data, so no text is built.
        if(card == null)
            return;

        var effectParts = data.effect.Split(':');
        // Plural suffix for the translation keys. Only a value of exactly 1 is singular.
        var sufix = (this.value == 1 ? "" : "s");
        var vlrText = valueText;

        string key = effectParts[0];
        string sub = (effectParts.Length > 1 ? effectParts[1] : "");

        description = "";
        var descWords = new List<string>();
        var formuWords = new List<string>();

        if(data.team_only == 1)
        {
            descWords.Add("[$fx_allies]");
            formuWords.Add("[$fx_allies]");
        }
        if(data.team_only == 2)
        {
            descWords.Add("[$fx_enemies]");
            formuWords.Add("[$fx_enemies]");
        }

        // Shows a range when overflow can raise the amount. For example, value 2 with overflow 1
        // reads "2~3", and the plural is then forced.
        if(overflowsToValue && overflow > 0)
        {
            sufix = "s";
            vlrText += "~" + (Mathf.Abs(this.value) + overflow);
        }

        // damages e related
        if(isDamage || isHitBack || isSteal)
        {
            string subTranslation = sub.ToUpper();
            string hexvlr = UIX.hexNegativeBright;
            // Throws if data.type is missing from effectTypes.
            string restype = effectTypes[data.type];

            descWords.Add("$fx_"+key+"@<"+hexvlr+">"+vlrText+"</color> "+subTranslation+"@"+restype+modifierSuffix);
            formuWords.Add("$fx_"+key+"@<"+hexvlr+">"+valueFormula+"</color> "+subTranslation+"@"+restype+modifierSuffix);
        }

        // heal e related
        if(isHeal)
        {
            string subTranslation = sub.ToUpper();
            string hexvlr = UIX.hexPositiveBright;

            descWords.Add("$fx_heal@<"+hexvlr+">"+vlrText+"</color> "+subTranslation+modifierSuffix);
            formuWords.Add("$fx_heal@<"+hexvlr+">"+valueFormula+"</color> "+subTranslation+modifierSuffix);
        }

        if(isMod && sub == "crit_perfect")
        {
            descWords.Add("$fx_crit_perfect");
            formuWords.Add("$fx_crit_perfect");
        }

        if(isCleanse)
        {
            string hexvlr = UIX.hexPositiveBright;
            if(sub == "burn")
            {
                descWords.Add("$fx_cleanse_subtype@<"+hexvlr+">"+vlrText+"</color>@$fx_burn@"+sufix);
                formuWords.Add("$fx_cleanse_subtype@<"+hexvlr+">"+valueFormula+"</color>@$fx_burn@"+sufix);
            }
            else
            {
                descWords.Add("$fx_cleanse_any@<"+hexvlr+">"+vlrText+"</color>@"+sufix);
                formuWords.Add("$fx_cleanse_any@<"+hexvlr+">"+valueFormula+"</color>@"+sufix);
            }
        }

        if(isElement)
        {
            string strVlrCond;
            if(this.value > 0)
            {
                strVlrCond = "$fx_empowers_element";
            }
            else
            {
                strVlrCond = "$fx_weakens_element";
            }

            string hex;
            if(data.effect_type == "buff")
            {
                hex = UIX.hexPositiveBright;
            }
            else
            {
                hex = UIX.hexNegativeBright;
            }

            descWords.Add(strVlrCond+"@$el_"+sub+"@<"+hex+">"+vlrText+"%</color>");
            formuWords.Add(strVlrCond+"@$el_"+sub+"@<"+hex+">"+valueFormula+"%</color>");
        }

        if(isConfusion)
        {
            string hex = UIX.hexNegativeBright;

            string conditions = "$fx_confuses";

            descWords.Add(conditions+"@<"+hex+">"+vlrText+"</color>");
            formuWords.Add(conditions+"@<"+hex+">"+valueFormula+"</color>");
        }

        if(isStatBasic || isStatMove)
        {
            string hex, strVlrCond;
            if(this.value > 0){
                strVlrCond = "$fx_increases";
            }else{
                strVlrCond = "$fx_decreases";
            }

            if(isBuff){
                hex = UIX.hexPositiveBright;
            }else{
                hex = UIX.hexNegativeBright;
            }

            // caso especial
            if(affectsProt){
                strVlrCond += "_set";
                descWords.Add(strVlrCond+" <"+hex+">"+vlrText+"</color> $fx_of [$"+sub+"]");
                formuWords.Add(strVlrCond+" <"+hex+">"+valueFormula+"</color> $fx_of [$"+sub+"]");
            }else{
                descWords.Add(strVlrCond+" [$"+sub+"] $fx_by <"+hex+">"+vlrText+"</color>");
                formuWords.Add(strVlrCond+" [$"+sub+"] $fx_by <"+hex+">"+valueFormula+"</color>");
            }
        }

        // extras
        if(isStun)
        {
            descWords.Add("$fx_stun");
            formuWords.Add("$fx_stun");
        }
        if(isProvoke)
        {
            descWords.Add("$fx_provoke");
            formuWords.Add("$fx_provoke");
        }
        if(isPushback)
        {
            string hex = UIX.hexNegativeBright;
            descWords.Add("$fx_pushback@<"+hex+">"+vlrText+"</color>@$fx_tile"+sufix);
            formuWords.Add("$fx_pushback@<"+hex+">"+valueFormula+"</color>@$fx_tile"+sufix);
        }

        // summon instantaneo
        if(isSummon)
        {
            // caso especial. So mostra raridade e limit quando tem 1 unico id
            string strRarity;
            if(UIX.colorSummons.ContainsKey(data.summon_quality))
                strRarity = UIX.colorSummons[data.summon_quality].HexCode();
            else    
                strRarity = UIX.hexInfoBright;

            int    limit   = data.summon_limit;
            string summons = "";

            // Every listed id is looked up, and the translated job names are joined with the "or"
            // key.
            List<int> summonJobIds = sub.Split(',').ToList().ConvertAll(x => Int32.Parse(x));
            List<DefJob> jobs = Client.DB.job.FindAll(x => summonJobIds.Contains(x.id));
            summons = String.Join(" $fx_or ", jobs.ConvertAll(job => Translator.Translate(job.name)));

            descWords.Add($"$fx_summon@<{strRarity}>{summons}</color>@{limit}");
            formuWords.Add($"$fx_summon@<{strRarity}>{summons}</color>@{limit}");
        }

        if(isMovish)
        {
            string effect = "$fx_" + data.effect;
            descWords.Add(effect ?? "");
            formuWords.Add(effect ?? "");
        }

        // efeitos de carta
        if(isCard)
        {
            var core = card.core;

            int range_min = core.range_min;
            int range_max = core.range_max;
            int drawQty = -1;

            // A self-range card uses the effect value as the card count. Otherwise the count is
            // range_max, shown as "3" for a fixed range and as "up to 3" when min and max differ.
            string fixedRange = vlrText;
            if(range_max == 0)
            {
                drawQty = this.value;
                fixedRange = this.value.ToString();
            }else{
                drawQty = range_max;
                if(range_min == range_max)
                {
                    fixedRange = range_max.ToString();
                }else{
                    fixedRange = "$fx_up_to " + range_max.ToString();
                }
            }

            // meta cards
            string subTranslation = sub.ToUpper();
            string hexvlr = UIX.hexPositiveBright;

            // This replaces the earlier suffix, so card texts agree with drawQty rather than
            // value.
            sufix = (drawQty == 1 ? "" : "s");

            if(affectsDraw)
            {
                descWords.Add("$fx_meta_draw@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
                formuWords.Add("$fx_meta_draw@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
            }

            if(affectsFreeAction)
            {
                descWords.Add("$fx_meta_free_action@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
                formuWords.Add("$fx_meta_free_action@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
            }

            if(affectsHalfCost)
            {
                descWords.Add("$fx_meta_half_cost@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
                formuWords.Add("$fx_meta_half_cost@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
            }

            if(affectsRedraw)
            {
                // Redraw names two counts: the cards picked by range, and the value for the
                // replacements.
                var sufix2 = (this.value == 1 ? "" : "s");
                descWords.Add("$fx_meta_redraw@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix+"@<"+hexvlr+">"+vlrText+"</color>@$fx_card"+sufix2);
                formuWords.Add("$fx_meta_redraw@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix+"@<"+hexvlr+">"+vlrText+"</color>@$fx_card"+sufix2);
            }

            if(affectsRecoverTop)
            {
                descWords.Add("$fx_meta_recover_top@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
                formuWords.Add("$fx_meta_recover_top@<"+hexvlr+">"+fixedRange+"</color>@$fx_card"+sufix);
            }
        }

        // carta de move -> dedimo
        if(card.core.main_type == "move")
        {
            string color = "#9FA0FF";
            descWords.Add($"$fx_move@<{color}>{card.core.range_max}</color>");
            formuWords.Add($"$fx_move@<{color}>{card.core.range_max}</color>");
        }

        // dedimo com counter
        if(data.duration > 0)
        {
            string color = "#9FA0FF";

            string durTranslation = data.duration.ToString();
            string sufix2 = (data.duration == 1 ? "" : "s");
            // For stun and provoke, overflow widens the duration. For example, duration 2 with
            // overflow 1 reads "2~3".
            if(overflowsToDuration && overflow > 0)
            {
                sufix2 = "s";
                durTranslation += "~" + (data.duration + overflow);
            }

            string s_tick = "?";

            // nao pode ter mais de um, so rola 1 tipo de tick
            if(data.duration_tick.StartsWith("turn"))
                s_tick = Translator.Translate("$fx_turn" + sufix2);

            if(data.duration_tick == "fx_attacked")
                s_tick = Translator.Translate("$"+data.duration_tick + sufix2);

            if(data.duration_tick.StartsWith("tp_"))
                s_tick = Translator.Translate($"$fx_tpcard" + sufix2 + $"@<{color}>${data.duration_tick}</color>");

            descWords.Add($"(<{color}>{durTranslation}</color> {s_tick})");
            formuWords.Add($"(<{color}>{durTranslation}</color> {s_tick})");
        }

        // no fim, translata todas as keywords
        descWords = descWords.ConvertAll(value => Translator.Translate(value));
        // Each entry is translated separately, then joined with spaces and closed with a period
        // unless it is empty or already ends with one. The formula list below gets the same
        // treatment.
        description = string.Join(" ", descWords);
        if(description != "" && !description.EndsWith("."))
            description += ".";

        // so pra acabar
        formuWords = formuWords.ConvertAll(value => Translator.Translate(value));
        formula = string.Join(" ", formuWords);
        if(formula != "" && !formula.EndsWith("."))
            formula += ".";
    }

    /// <summary>
    /// hitChance = exec_chance * (1 + angle bonus + caster HITCHANCE/100 - target DODGE or
    /// RESIST/100 + elemental terms). Without a caster or target, their terms are zero.
    /// </summary>
    private void CalculateChance()
    {
        // valores na tela
        float angBonus  = 0f;
        float evaChance = 0f;
        float elChance  = 0f;

        if(data.check_angle && hasCaster && hasTarget)
        {
            if(target.IsAffected("stun"))
            {
                // hit on stuned
                angBonus = BattleController.Get().battleConfig.hitBonusFull;
            }
            else
            {
                // 0 ~ 360
                float angCaster_oX = caster.gridPos.cell.AngleTo(target.gridPos.cell, true);

                // A negative angle from AngleTo skips the facing bonus entirely.
                if(angCaster_oX >= 0f)
                {
                    float angTarget_oX = selfAngles[target.GetFacing()];
                    // Difference between where the caster stands and the target's back. For
                    // example, a caster at 90° and a target facing 0° give |90 - 0 - 180| = 90,
                    // which is the half bonus.
                    float angDifference = Mathf.Abs(angCaster_oX - angTarget_oX - 180f);
                    angBonus = GetBonusAngle(angDifference);
                }
            }
        }

        if(data.check_dodges)
        {
            if(data.type == EffectType.PHYSICAL)
                evaChance = (target?.GetStat(Stat.DODGE, true, false) ?? 0f) / 100f;

            if(data.type == EffectType.MAGICAL)
                evaChance = (target?.GetStat(Stat.RESIST, true, false) ?? 0f) / 100f;
        }

        if(data.check_elements)
        {
            elChance += caster?.GetEmpoweredHit(data.element) ?? 0;

            if(affectedByConflict)
            {
                elChance += target?.GetConflictHit(data.element) ?? 0;
            }
        }

        float casterHitChance = (hasCaster ? caster.GetStat(Stat.HITCHANCE, true, false) / 100f : 0f );
        float accPercentor = angBonus + casterHitChance - evaChance + elChance;
        // For example, exec_chance 75 with accPercentor 0.1 gives 82.5.
        hitChance = (data.exec_chance * (1f + accPercentor));

        // warnings na tela
        var displayColor = Color.white;
        // A penalty rounds down and turns the text red. A bonus rounds up and turns it green, so
        // 82.5 becomes 83. With no change it rounds to nearest.
        if(accPercentor < 0f)
        {
            hitChance = Mathf.FloorToInt(hitChance);
            displayColor = UIX.colorNegativeBright;
        }

        if(accPercentor > 0f)
        {
            hitChance = Mathf.CeilToInt(hitChance);
            displayColor = UIX.colorPositiveBright;
        }

        if(accPercentor == 0f)
        {
            hitChance = Mathf.RoundToInt(hitChance);
        }

        // text cleaning
        chanceText = $"{hitChance}%";
        // The text is then cleared when no angle or dodge check applies, the chance is exactly 100
        // and the effect is not a debuff, or when the effect always hits.
        chanceColor = displayColor;

        // esconde texto caso fique vazio
        if(!data.check_angle && !data.check_dodges && hitChance == 100 && data.effect_type != "debuff") chanceText = "";

        // sempre acerta
        if(data.always_hit) chanceText = "";
    }

    /// <summary>
    /// Maps the angle difference (0 to 360) to a bonus from the battle config. Exact diagonals and
    /// sides are handled first, and other angles take the value of the first key above them.
    /// </summary>
    private float GetBonusAngle(float angle)
    {
        BattleController battle = BattleController.Get();

        float anglesFull = battle.battleConfig.hitBonusFull;
        float anglesHalf = battle.battleConfig.hitBonusHalf;

        if(angle == 45f  || angle == 315f) { return -anglesFull; }
        if(angle == 90f  || angle == 270f) { return anglesHalf; }
        if(angle == 135f || angle == 225f) { return anglesFull; }

        // Checked from 45 upward. For example, 100 falls under 135 for the half bonus, 300 falls
        // under 315 for minus half, and 360 or more gives 0.
        var dictAngles = new Dictionary<float, float>();
        dictAngles.Add(45f, -anglesFull);
        dictAngles.Add(90f, -anglesHalf);
        dictAngles.Add(135f, anglesHalf);
        dictAngles.Add(225f, anglesFull);
        dictAngles.Add(270f, anglesHalf);
        dictAngles.Add(315f, -anglesHalf);
        dictAngles.Add(360f, -anglesFull);
        foreach(var kp in dictAngles)
        {
            if(angle < kp.Key) return kp.Value;
        }
        return 0;
    }

    /// <summary>
    /// Inactive effects are drawn at 60% opacity.
    /// </summary>
    public void SetAlpha(GameObject go)
    {
        go.SetAlpha(active ? 1 : 0.6f);
    }

    /// <summary>
    /// Effects executed on the caster take the caster colour first. Otherwise the colour is chosen
    /// by team filter: none, same team, or other team.
    /// </summary>
    public void SetBackground(UnityEngine.UI.Image image)
    {
        image.sprite = UIX.LoadSprite("UI/Windows/stage_frame_white");

        if(data.exec_on == "caster")
        {
            image.color = UIX.colorCaster;
        }
        else if(data.team_only == 0)
        {
            image.color = Color.white;
        }
        else
        {
            image.color = (data.team_only == 1 ? UIX.colorTeamOne : UIX.colorTeamTwo);
        }
    }
}
