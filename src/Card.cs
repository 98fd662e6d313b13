/*
 * Builds a skill card from database definitions or a battle pack, then tailors it to one unit.
 * SetUnit reloads the ranked core, effects and animations. It then recomputes effect values from
 * the unit's stats, swaps in a job-specific image code, refreshes effect texts, extends range and
 * scales cost by the unit's level. Range bonuses are added onto core.range_max in place, so they
 * build up across calls unless ResetValues reloads the core first. The remaining members turn
 * counts, cost, range, icons and tooltip keys into display strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class Card {
	public DefCard rawcore;
	/// <summary>
	/// Working definition that SetUnit, SetRangeByUnit and CalculateValuesFor modify; LoadCore
	/// replaces it with a clone of the ranked database entry.
	/// </summary>
	public DefCard core;

	public List<CardEffect> effects = new();
	public List<DefCardAnimation> animations = new();

	public int rank = 1;
	public UnitTag? unitTag;
	/// <summary>
	/// A value of -1 means no unit-based cost has been computed; rCost then falls back to the base
	/// cost, and UnsetUnit restores -1.
	/// </summary>
	int calc_cost_value = -1;

	public PlayerUnit tempCaster;
	public PlayerUnit tempTarget;

	/// <summary>
	/// Attribute names that CalcFxValue checks for every effect: for each one, the effect's
	/// coefficient is multiplied by the unit's stat of the same name.
	/// </summary>
	static List<string> atrModifiers = new() { "weapon", "level", "vit", "sta", "wis", "str", "dex", "int", "spr", "move", "armor" };

	public SkillType skillType = SkillType.UNDEFINED;
	public List<int> itemIds = new();
	public int idConsumable = 0;

	[JsonConstructor]
	public Card() {
	}

	Color color;

	Dictionary<RangeColor, string> colorColors = new() {
		{ RangeColor.ATTACK, "red" },
		{ RangeColor.MIXED, "yellow" },
		{ RangeColor.BUFF, "green" },
		{ RangeColor.SUMMON, "#ffa07a" },
		{ RangeColor.MOVE, "blue" },
	};

	/// <summary>
	/// A null pack leaves the card unchanged. Effects are rebuilt from the pack's effect data, and
	/// animations are loaded only if none are held yet.
	/// </summary>
	public Card CreateFromBattleCard(PackCard raw) {
		if (raw != null) {
			this.rawcore = raw.core;
			this.core = raw.core;
			this.rank = raw.rank;
			this.effects.Clear();
			raw.effects.ForEach(data => {
				CardEffect fx = new CardEffect {
					card = this,
					data = data,
					summon = data.summon,
				};
				this.effects.Add(fx);
			});
			LoadAnimations();
		}
		return this;
	}

	/// <summary>
	/// LoadCore must run first, because effects and animations are looked up by core.id.
	/// </summary>
	public Card LoadFrom(int id, int rank) {
		LoadCore(id, rank);
		LoadEffects();
		LoadAnimations();
		return this;
	}

	public string name => core?.name;

	public string GetNameWithId() => core?.name;

	/// <summary>
	/// For example, id 12 at rank 3 gives "12.3"; GetAmountForUnit uses this key to count copies on
	/// a unit.
	/// </summary>
	public string key => string.Format("{0}.{1}", core.id, rank);

	/// <summary>
	/// The default of -1, or any value that is not positive, keeps the current rank.
	/// </summary>
	void LoadCore(int id, int newrank = -1) {
		if (newrank > 0)
			this.rank = newrank;

		this.core = Client.DB.card.Find(x => x.id == id).GetRankedVersion(this.unitTag, this.rank).Clone<DefCard>();
	}

	private void ResetValues() {
		// Passes only the id, so the reload uses the rank and unitTag already set.
		LoadCore(this.core.id);
		LoadEffects();
		LoadAnimations();
	}

	void UpdateImageFor(PlayerUnit pUnit) {
		if (pUnit == null) return;
		DefJobSkill jobSkill = Client.DB.job_skill.Find(x => x.card_id == core.id && x.job_id == pUnit.core.job_id);
		// A null or empty variant keeps the default code, which sprite uses to build the image
		// path.
		if (jobSkill != null && jobSkill.code_variant != "" && jobSkill.code_variant != null) {
			Debug.Log($"Card {core.name} (code={core.code}) has job variant {jobSkill.code_variant}");
			core.code = jobSkill.code_variant;
		}
	}

	/// <summary>
	/// A card with no element always passes this check.
	/// </summary>
	public bool IsNotElement(CoreElement element) => core.element == CoreElement.NONE || core.element != element;
	public bool isElemental => core.element != CoreElement.NONE;
	public bool showElement => this.isElemental || core.maxRank > 1 || this.rank > 1;

	public bool isMeta => this.core?.main_type == "meta";
	public bool isMove => this.core?.main_type == "move";

	/// <summary>
	/// A computed cost above zero is shown as an integer. Otherwise a positive base cost is shown
	/// as a percentage, for example 12 gives "12%". Anything else gives "0".
	/// </summary>
	public string rCost => this.calc_cost_value > 0 ? this.calc_cost_value.ToString() : this.core.cost_value > 0 ? core.cost_value.ToString("0.#")+"%" : "0";
	public Sprite sprite => UIX.LoadSprite($"Skills/SD/{core.code}", true);

	public int vCost => this.calc_cost_value;

	public string GetAmountForGrimory() {
		PlayerCard pCard = MyPlayer.Get().GetPCardByCardIdRank(core.id, rank);
		int equipped = 0;
		int qty = 0;
		if (pCard != null) {
			equipped = pCard.core.equipped;
			qty = pCard.core.qty;
		}
		return GetAmountString(equipped, qty);
	}

	public string GetAmountForUnit(PlayerUnit pUnit) => GetAmountForUnit(pUnit, out int count, out int limit);
	public string GetAmountForUnit(PlayerUnit pUnit, out int count) => GetAmountForUnit(pUnit, out count, out int limit);
	public string GetAmountForUnit(PlayerUnit pUnit, out int count, out int limit) {
		count = pUnit.GetCardCount(key);
		limit = pUnit.GetCardLimit(this);
		return GetAmountString(count, limit);
	}

	/// <summary>
	/// A limit of -2 gives "x5"; a limit of -1 or 0 means no limit and shows the plain count.
	/// Otherwise it shows "3/4", with the limit in the negative colour once the count reaches it.
	/// </summary>
	public string GetAmountString(int qtyNow, int qtyMax) {
		if (qtyMax == -2)
			return $"x{qtyNow}";
		if (qtyMax == -1 || qtyMax == 0)
			return $"{qtyNow}";

		string hexColor = qtyNow >= qtyMax ? UIX.hexNegativeBright : UIX.hexInfoBright;
		return $"{qtyNow}<color=#B5B5B5>/</color><color={hexColor}>{qtyMax}</color>";
	}

	/// <summary>
	/// Sums the current effect values, which are unit-adjusted only after CalculateValuesFor has
	/// run.
	/// </summary>
	public int GetPower() => effects.Sum(fx => fx.data.value);

	public bool CouldBeEquippedBy(PlayerUnit pUnit) {
		CoreElement element = pUnit.GetConflictElement();
		return IsNotElement(element);
	}

	/// <summary>
	/// The rank and unitTag are set before ResetValues because both feed GetRankedVersion. Values
	/// are calculated before SetTempCaster so the refreshed texts show them. A null unit falls
	/// through to UnsetUnit.
	/// </summary>
	public void SetUnit(PlayerUnit pUnit, int rank = -1, bool reset = true) {
		if (rank >= 0) this.rank = rank;

		if (pUnit != null) {
			unitTag = pUnit.unitTag;

			// When reset is false, the range bonuses below are added again on top of the current
			// core.range_max.
			if (reset) ResetValues();
			CalculateValuesFor(pUnit);
			UpdateImageFor(pUnit);
			SetTempCaster(pUnit);
			SetRangeByUnit(pUnit);
			SetCostByUnit(pUnit);
		} else {
			UnsetUnit();
		}
	}

	/// <summary>
	/// Swords and daggers share the blade range stat. The summed bonus is rounded once and added to
	/// the maximum range, and god mode then overrides the range.
	/// </summary>
	void SetRangeByUnit(PlayerUnit pUnit) {
		float range_bonus = 0;
		TalentSkill talent_skill = this.core.talent_skill;
		if (talent_skill == TalentSkill.SWORD || talent_skill == TalentSkill.DAGGER) {
			range_bonus += pUnit.GetStat(Stat.RANGE_BLADE);
		}
		if (talent_skill == TalentSkill.SPEAR) {
			range_bonus += pUnit.GetStat(Stat.RANGE_SPEAR);
		}
		if (talent_skill == TalentSkill.BOW) {
			range_bonus += pUnit.GetStat(Stat.RANGE_BOW);
		}
		if (talent_skill == TalentSkill.STAFF) {
			range_bonus += pUnit.GetStat(Stat.RANGE_STAFF);
		}
		if (talent_skill == TalentSkill.CONSUMABLE) {
			range_bonus += pUnit.GetStat(Stat.RANGE_CONSUMABLE);
		}
		this.core.range_max += range_bonus.JSround();
		//test if god mode applies
		if (Client.godmode && Client.godflags.max_range) {
			if (this.core.range_min > 1) this.core.range_min = 1;
			this.core.range_max = 99;
		}
    }

    /// <summary>
    /// Compounds 9.5% for each level above 1. For example, a base of 100 at level 3 gives 100 ×
    /// 1.095 × 1.095 ≈ 119.9 before rounding. At level 1 or below the base cost is kept.
    /// </summary>
    public void SetCostByUnit(PlayerUnit pUnit) {
		if (pUnit == null) return;

		float new_cost = core.cost_value;

		//apply inflation (+9.5% per level)
		for (int i = 1; i < pUnit.core.level; i++) {
			new_cost *= 1.095f;
		}

		this.calc_cost_value = new_cost.JSround();
	}

	public void SetTempCaster(PlayerUnit unit) {
		this.tempCaster = unit;
		UpdateFxTexts();
	}

	public void SetTempTarget(PlayerUnit unit) {
		this.tempTarget = unit;
		UpdateFxTexts();
	}

	/// <summary>
	/// After the reload and text refresh, each value text is replaced by a "?" placeholder, and
	/// movement-type effects are blanked.
	/// </summary>
	public void UnsetUnit() {
		this.calc_cost_value = -1;
		ResetValues();
		LoadCore(core.id);
		UpdateFxTexts();
		this.effects.ForEach(fx => {
			fx.valueText = "?";
			if (fx.isMovish) fx.valueText = "";
		});
	}

	void LoadEffects() {
		this.effects.Clear();

		// Each effect is taken at this card's rank and unitTag, then sorted by ascending id so the
		// display order is stable.
		List<DefCardEffect> list = Client.DB.card_effect.FindAll(x => x.card_id == core.id).ConvertAll<DefCardEffect>(x => x.GetRankedVersion(unitTag, rank));
		list.Sort((a, b) => {
			if (a.id < b.id) return -1;
			return a.id > b.id ? 1 : 0;
		});

		list.ForEach(data => {
			CardEffect fx = new CardEffect {
				card = this,
				data = data,
			};
			this.effects.Add(fx);
		});
	}

	public void UpdateFxTexts() => this.effects.ForEach(fx => fx.UpdateData(this.tempCaster, this.tempTarget));

	public bool isConsumable => idConsumable != 0;

	/// <summary>
	/// Each effect value is rebuilt from base_value, so values do not compound across calls.
	/// However, "mod:range_max" effects add to core.range_max every time unless resetFirst reloads
	/// the core.
	/// </summary>
	public void CalculateValuesFor(PlayerUnit pUnit, bool resetFirst = false) {
		if (pUnit == null) return;

		if (resetFirst) ResetValues();

		foreach(CardEffect ce in this.effects) {
			//add any bonus that may apply
			int new_value = CalcFxValue(ce.data, pUnit);
			
			//check if the effect is range max, if yes, then add it to the max range
			if (ce.data.effect == "mod:range_max") {
				core.range_max += new_value;
			}

			//set the new calculated value
			ce.data.value = new_value;
		}

		skillType = pUnit.GetCardSkillType(this.core.id);
		this.itemIds.Clear();
		this.idConsumable = 0;
		// For gear skills, itemIds lists the unit's equipped items that grant this card.
		// idConsumable is the first of those whose database type is GCONSUMABLE, or 0 (Find's
		// default) when there is none.
		if(skillType == SkillType.GEAR) {
			List<Item> items = pUnit.gears.ConvertAll(gear => gear.pItem.item);
			this.itemIds = items.FindAll(item => item.skills.Exists(skill => skill.core.card_id == this.core.id)).ConvertAll(item => item.core.id);
			this.idConsumable = itemIds.Find(id => Client.DB.item.Find(x => x.id == id).type == ItemType.GCONSUMABLE);
		}
	}

	/// <summary>
	/// For example, base 10 with a str coefficient of 0.5 and a unit str of 7 gives 13.5, which
	/// floors to 13. Negative totals floor downward, so -2.5 becomes -3.
	/// </summary>
	int CalcFxValue(DefCardEffect fx, PlayerUnit pUnit) {
		//get the base value of the skill effect
		float value = fx.base_value;

		//add bonus according to stats
		foreach(string atr in atrModifiers) {
			value += AddFxStat(fx, pUnit, atr);
		}
		
		return Mathf.FloorToInt(value);
	}

	/// <summary>
	/// A failed lookup is logged and treated as 0, and a null unit also gives 0, so neither case
	/// adds anything to the effect value.
	/// </summary>
	float AddFxStat(DefCardEffect fx, PlayerUnit pUnit, string atr) {
		float value = 0;

		if (pUnit != null) {
			float fxValue = 0;
			int unitStatValue = 0;
			
			try {
				fxValue = fx.GetPr(atr);
			} catch (Exception ex) {
				Debug.LogError($"fx.GetValue {atr} failed");
				Debug.LogError(ex.Message);
			}
			try {
				unitStatValue = pUnit.GetStat(atr);
			} catch (Exception ex) {
				Debug.LogError($"pUnit.GetStat {atr} failed");
				Debug.LogError(ex.Message);
			}
			if (fxValue != 0 && unitStatValue != 0) {
				value += fxValue * unitStatValue;
			}
		}
		return value;
	}

	void LoadAnimations() {
		// Returns early once animations are loaded, so later calls keep the first list.
		if (this.animations.Count != 0) return;
		this.animations = Client.DB.card_animation.FindAll(x => x.card_id == core.id);
	}

	public Color GetRangeColor() => core.GetRangeColor();

	/// <summary>
	/// Meta cards show "0", "min-max" or the max. Other cards show the max, prefixed by the min
	/// only when the min is above 1. For example, 2..4 gives "2-4" and 1..4 gives "4". A self-cast
	/// star splash such as "star:2" with max 0 shows "2".
	/// </summary>
	public string GetRangeString() {
		int rangeMin = core.range_min;
		int rangeMax = core.range_max;
		string type = core.main_type;
		string aoe = core.cells_affected;
		RangeStyle style = core.range_style;

		if (type == "meta") {
			if (rangeMax == 0) return "0";
			if (rangeMin != rangeMax) return rangeMin.ToString() + "-" + rangeMax.ToString();
			return rangeMax.ToString();
		} else {
			string range = rangeMax.ToString();
			if (rangeMin > 1) range = rangeMin.ToString() + "-" + range;
			if (rangeMin == rangeMax) range = rangeMax.ToString();
			string[] aoe_s = aoe.Split(':');
			string aoe_type = aoe_s[0];
			if (style == RangeStyle.CELL && rangeMax <= 0 && aoe_type == "star") {
				range = aoe_s[1];
			}
			return range;
		}
	}

	/// <summary>
	/// Order matters: a star splash wins over the line and square styles, and the self check only
	/// runs after those styles and cleave.
	/// </summary>
	public string GetRangeCode() {
		int rangeMax = core.range_max;
		string type = core.main_type;
		string aoe = core.cells_affected;
		RangeStyle style = core.range_style;

		if (type == "meta") {
			return "card";
		} else {
			string[] aoe_s = aoe.Split(':');
			string aoe_type = aoe_s[0];
			if (style == RangeStyle.CELL && aoe_type == "star") {
				if (rangeMax <= 0) return "range-self-splash";
				return "range-splash";
			}
			if (style == RangeStyle.LINE) return "range-line";
			if (style == RangeStyle.SQUARE) return "range-square";
			if (aoe == "cleave") return "range-cleave";
			if (rangeMax == 0) return "range-self";
			return "range";
		}
	}

	public Sprite GetRangeIcon() => UIX.LoadSprite($"UI/Icons/Ranges/{this.GetRangeCode()}");

	/// <summary>
	/// Builds a translation key with @-separated arguments; for example, "star:2" becomes the area
	/// key "$tt_battle_range_area_star-2".
	/// </summary>
	public string GetRangeTooltipString() {
		int rangeMin = core.range_min;
		int rangeMax = core.range_max;
		string aoe = core.cells_affected;
		RangeStyle style = core.range_style;
		string[] aoe_s = aoe.Split(':');

		string rangeType = "$tt_battle_range_mode_free";
		if (style == RangeStyle.LINE) rangeType = "$tt_battle_range_mode_line";

		string effectiveArea = "$tt_battle_range_area_cell";
		if (aoe == "line") effectiveArea = "$tt_battle_range_area_line";
		if (aoe.StartsWith("star")) effectiveArea = "$tt_battle_range_area_star-" + aoe_s[1];

		return string.Format(
			"$tt_battle_range_description@{0}@{1}@{2}@{3}",
			rangeMin,
			rangeMax,
			rangeType,
			effectiveArea
		);
	}

	/// <summary>
	/// Orders cards by id first and rank second, with signs taken from integer subtraction.
	/// </summary>
	public int CompareTo(Card other) {
		if (this.core.id != other.core.id) return this.core.id - other.core.id;
		if (this.rank != other.rank) return this.rank - other.rank;
		return 0;
	}
}
