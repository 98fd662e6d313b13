/*
 * Holds one unit's persistent data and in-battle state, derives its stats, and manages its
 * talents, card ranks, deck cards, gear, buffs and status effects. ApplyPackPlayerUnit builds the
 * unit from saved data in a fixed order: talents, gear, permanent and temporary buffs, base stats,
 * rank points, deck cards, then skills and card values. ApplyPackBattleUnit overlays server battle
 * data and replaces liveStats with the server's copy. GetStat combines job, gear, temporary,
 * permanent and talent sources and memoizes the result in cachedStats until OnAnyStatChanged
 * clears it. Equip and unequip operations return WsFallbackData so callers get a status, an error
 * key and a silent flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using TMPro;
using Sirenix.Utilities;

public class PlayerUnit
{
	/// <summary>
	/// Deduplicated mechanics gathered from cards through ApplyCardMechanics; ResetCardMechanics
	/// empties it.
	/// </summary>
	public List<CardMechanic> cardMechanics = new List<CardMechanic>();

	public DefPlayerUnit core;
	public UnitTag unitTag;
	public DefJob job;
	/// <summary>
	/// A value of 2 multiplies the MAX_HP factor by the level growth bonus in SetupStats, for
	/// non-summons only.
	/// </summary>
	public int growth = 1;

	/// <summary>
	/// Job base attributes and derived maxima built by SetupStats, or the server's copy in battle;
	/// GetStatJob reads it.
	/// </summary>
	public Stats liveStats;
	/// <summary>
	/// Gear bonuses plus the WEAPON damage total, rebuilt by RefreshStatGears.
	/// </summary>
	public Stats statsGears;

	public List<EquippedItem> gears = new List<EquippedItem>();

	public List<PlayerUnitCard> puCards = new List<PlayerUnitCard>();
	public List<UnitSkill> skills = new List<UnitSkill>();
	public BattleData battleData;
	public List<PermBuff> permBuffs = new List<PermBuff>();
	/// <summary>
	/// Sum of permBuffs, rebuilt by RefreshPermAttrs.
	/// </summary>
	public Stats permStats = new Stats();
	public List<TempBuff> tempBuffs = new List<TempBuff>();
	/// <summary>
	/// Sum of every temp buff's effects, rebuilt by RefreshTempAttrs.
	/// </summary>
	public Stats tempStats = new Stats();
	public SpriteController sprCtrl;
	public MCell gridPos;

	/// <summary>
	/// Memo for GetExpLevel, keyed by level.
	/// </summary>
	Dictionary<int, int> cachedExp = new Dictionary<int, int>();
	/// <summary>
	/// When true, Regen does nothing.
	/// </summary>
	bool inBattle = false;

	/// <summary>
	/// Job attribute suffixes; SetupStats reads the job field "atr_" plus each one.
	/// </summary>
	static List<string> jobAtrs = new List<string>() { "vit", "sta", "wis", "str", "dex", "int", "spr" };
	/// <summary>
	/// Elemental bonus fraction set by ApplyElementalPower; 0.2 scales every job attribute by 1.2.
	/// </summary>
	float prBonusElemental;

	/// <summary>
	/// Memo for GetStat, keyed by the stat name plus "-ig" and "-fw" flags, so each flag
	/// combination is cached separately.
	/// </summary>
	public Dictionary<string, int> cachedStats = new Dictionary<string, int>();

	/// <summary>
	/// Opposing element pairs; each entry is mirrored, so a lookup works in both directions.
	/// </summary>
	private Dictionary<CoreElement, CoreElement> elementConflict = new Dictionary<CoreElement, CoreElement>()
	{
		{ CoreElement.DARK, CoreElement.LIGHT },
		{ CoreElement.LIGHT, CoreElement.DARK },
		{ CoreElement.WIND, CoreElement.EARTH },
		{ CoreElement.EARTH, CoreElement.WIND },
		{ CoreElement.FIRE, CoreElement.WATER },
		{ CoreElement.WATER, CoreElement.FIRE },
	};

	/// <summary>
	/// Unspent talent points: current level minus the total cost of all ranks bought, set by
	/// UpdateTalentPoints.
	/// </summary>
	public int talent_points;


	/// <summary>
	/// Per-rank cost tables keyed by a talent's base cost and indexed by the rank being left. A
	/// base-cost-1 talent costs 1, 3, 5, 7 and 10 for ranks one to five. Base costs not listed here
	/// cost the base value for every rank.
	/// </summary>
	Dictionary<int, List<int>> talentUpcost = new Dictionary<int, List<int>>
	{
		{ 1, new List<int>{ 1, 3, 5, 7, 10 } },
		{ 2, new List<int>{ 2, 5 } },
		{ 4, new List<int>{ 4, 6 } }
	};

	/// <summary>
	/// Unspent card rank points: current level minus the cumulative cost of every card rank, set by
	/// UpdateRankPoints.
	/// </summary>
	public int rank_points;

	public enum RelationType
	{
		SELF,
		ALLY,
		ENEMY,
		NONE
	}

	#region SETUP


	public static PlayerUnit FromPackPlayerUnit(PackPlayerUnit raw)
	{
		PlayerUnit unit = new PlayerUnit();
		unit.ApplyPackPlayerUnit(raw);
		return unit;
	}

	/// <summary>
	/// Order matters: SetupStats needs job, SetupTempBuffs iterates core.temp_buffs, and
	/// RefreshValues runs last so card values see the final gear and stats.
	/// </summary>
	public void ApplyPackPlayerUnit(PackPlayerUnit raw)
	{
		if (raw == null)
			return;

		core = raw.core;
		job = Client.DB.job.Find(x => x.id == core.job_id);
		growth = raw.growth;
				
		// SetupTempBuffs enumerates this dictionary without a null check, so it is created empty
		// here.
		if (core.temp_buffs == null)
		{
			core.temp_buffs = new Dictionary<int, int>();
		}

		UpdateTalentPoints();

		SetupGear();
		SetupPermBuffs();
		SetupTempBuffs();
		SetupStats();

		UpdateRankPoints();
		SetupCards(raw.cards);
		RefreshValues();
	}

	public static PlayerUnit FromPackBattleUnit(PackBattleUnit raw, bool rejoining = false)
	{
		PlayerUnit unit = new PlayerUnit();
		unit.ApplyPackBattleUnit(raw, rejoining);
		return unit;
	}

	/// <summary>
	/// Overlays server battle data on this unit; a null pack is ignored.
	/// </summary>
	public void ApplyPackBattleUnit(PackBattleUnit raw, bool rejoining = false)
	{
		if (raw == null)
			return;

		// The id from before the overwrite is only compared in order to log a mismatch; the new
		// data is applied either way.
		int id_before = core?.id ?? 0;
		core = raw.core;

		unitTag = raw.unitTag;

		int id_after = core?.id ?? 0;

		if (id_before != 0 && id_after != 0 && id_before != id_after)
		{
			Debug.LogError($"Unit ID changed from {id_before} to {id_after}");
		}

		// With talents emptied, GetTalentValue returns 0, so AdjustStatTalents leaves every stat
		// as the server sent it.
		if (core.talents != null)
			core.talents.Clear();

		growth = raw.growth;

		job = Client.DB.job.Find(x => x.id == core.job_id);
		
		// Replaces the locally computed job stats with the server's values for this battle.
		liveStats = raw.liveStats;
		liveStats.AppendUnit(this);

		// The first battleData object is kept for the rest of the battle, so later packs only
		// update facing, CT and cards on it.
		if (battleData == null)
		{
			battleData = raw.battleData;
		}

		// Facing is not applied while the sprite is moving.
		if (sprCtrl?.isMoving != true)
			SetFacing(raw.battleData.facing);

		SetCT(raw.battleData.ct);

		// Status effects are only replayed when rejoining; during normal play they arrive through
		// AddStatusEffect calls.
		if (rejoining && raw.battleData?.statusEffects != null)
			raw.battleData.statusEffects.ForEach(AddStatusEffect);
	}

	public void SetFacing(string facing)
	{
		// An empty facing string leaves the current facing unchanged.
		if (battleData == null || facing == "") return;
		battleData.facing = facing;
		SetSpriteFacing(facing);
	}

	/// <summary>
	/// Applies the unit first, then its card piles, then notifies CHANGE listeners.
	/// </summary>
	public void ApplyActionResult(WsActionResultData result)
	{
		ApplyPackBattleUnit(result.unit);
		SetBattleCards(result.cards, result.graveyard, result.voided);
		FireEvent(UnitEvent.CHANGE);
	}

	public void SetBattleCards(List<PackBattleCard> cards, List<PackBattleCard> graveyard, List<PackBattleCard> voided)
	{
		// Outside battle there is no battleData, and the piles are dropped.
		if (this.battleData == null) return;
		battleData.cards = cards;
		battleData.graveyard = graveyard;
		battleData.voided = voided;
	}

	/// <summary>
	/// Skills are rebuilt first because RefreshStatGears and the card value passes read the gear
	/// list that SetupSkills sorts.
	/// </summary>
	public void RefreshValues() {
		SetupSkills();
		RefreshStatGears();
		puCards?.ForEach(x => x.card.CalculateValuesFor(this, true));
		skills?.ForEach(x => x.card.CalculateValuesFor(this, true));
	}

	#endregion

	/// <summary>
	/// Falls back to the job name when the unit has no custom name.
	/// </summary>
	public string name { get { return (string.IsNullOrEmpty(core.name)) ? job.name : core.name; } }
	public string label { get { return $"u{core.id}:{job.name}"; } }

	public string image { get { return job.GetImage(GetSkin()); } }

	/// <summary>
	/// Chooses the skin in priority order: unit skin, then job skin, then "default".
	/// </summary>
	private string GetSkin()
	{
		if (!string.IsNullOrEmpty(core.skin))
			return core.skin;

		if (!string.IsNullOrEmpty(job.skin))
			return job.skin;

		return "default";
	}

	/// <summary>
	/// The unit counts as alive while its HP, derived from the HP fraction, is above zero.
	/// </summary>
	public bool alive { get { return (GetResource(UnitResource.HP) > 0); } }


	/// <summary>
	/// Returns the cumulative experience threshold: level 1 is 100, level 2 is 300, level 3 is 600,
	/// which is 50·L·(L+1). Zero or negative levels give 0. GrantExp compares core.experience
	/// against this value for the current level.
	/// </summary>
	public int GetExpLevel(int level)
	{
		if (level <= 0)
			return 0;
		if (cachedExp.ContainsKey(level))
			return cachedExp[level];
		int value = 100 * level + GetExpLevel(level - 1);
		cachedExp[level] = value;
		return value;
	}

	public void SetInBattle(bool flag)
	{
		inBattle = flag;
	}

	/// <summary>
	/// Rebuilds liveStats immediately, so the new bonus applies to all job attributes.
	/// </summary>
	public void ApplyElementalPower(float value)
	{
		prBonusElemental = value;
		SetupStats();
	}

	/// <summary>
	/// Builds liveStats from the job definition. At level 3 the growth factor is 1.1² = 1.21, so a
	/// job vit of 10 becomes 12.1, which JSround turns into a whole value. Summons are scaled by
	/// quality: 0.5 for minion, 0.75 for normal, 1 for elite, and 0.1 otherwise.
	/// </summary>
	void SetupStats()
	{
		liveStats = new Stats();
		liveStats.AppendUnit(this);
		// Level growth
		float growthBonus = 1f;
		float growthSummon; // Summoned creatures use the summoner level which might be different than theirs
		for (int i = 1; i < core.level; i++)
			growthBonus *= 1.1f;

		// Jobs growth
		growthSummon = 1f;
		if (core.summon == true)
		{
			growthSummon = 0.1f;
			if (core.summon_quality == SummonQuality.MINION) { growthSummon = 0.5f; }
			if (core.summon_quality == SummonQuality.NORMAL) { growthSummon = 0.75f; }
			if (core.summon_quality == SummonQuality.ELITE) { growthSummon = 1f; }
		}

		float colorMultiplier = 1f + prBonusElemental;

		foreach (string atr in jobAtrs)
		{
			string fieldname = "atr_" + atr;
			int val = job.GetValue<int>(fieldname);

			float value = (float)val * growthBonus * growthSummon;
			float result = value * colorMultiplier;
			SetStatJob(atr, result.JSround());
		}

		// Bonus Growth
		float bonusGrowthHP = 5f;
		float bonusGrowthAP = 5f;
		float bonusGrowthMP = 5f;
		if (growth == 2 && !core.summon) // Growth bonus only affects HP and has no effect on summons
		{
			bonusGrowthHP *= growthBonus;
		}

		// Maxima derive from the rounded attributes: each point of VIT gives 5 MAX_HP, STA gives 5
		// MAX_AP, and WIS gives 5 MAX_MP.
		liveStats.Include(Stat.MAX_HP, (liveStats.Get(Stat.VIT) * bonusGrowthHP).JSround());
		liveStats.Include(Stat.MAX_AP, (liveStats.Get(Stat.STA) * bonusGrowthAP).JSround());
		liveStats.Include(Stat.MAX_MP, (liveStats.Get(Stat.WIS) * bonusGrowthMP).JSround());

		liveStats.Include(Stat.AGGRO, job.aggro);
		liveStats.Include(Stat.MOVE, job.move);
		liveStats.Include(Stat.SPD, job.spd);

		liveStats.Include(Stat.HITCHANCE, 0);
		liveStats.Include(Stat.ARMOR, 0);
		liveStats.Include(Stat.PROT, 0);
		liveStats.Include(Stat.CRITCHANCE, 5);
		liveStats.Include(Stat.DODGE, 0);
		liveStats.Include(Stat.RESIST, 0);
	}


	/// <summary>
	/// Resources are stored as fractions of their maximum; pr_hp 0.5 with MAX_HP 60 gives 30.
	/// </summary>
	public int HP { get { if (core == null) return 0; return (core.pr_hp * GetStat(Stat.MAX_HP)).JSround(); } }

	public int AP { get { if (core == null) return 0; return (core.pr_ap * GetStat(Stat.MAX_AP)).JSround(); } }

	public int MP { get { if (core == null) return 0; return (core.pr_mp * GetStat(Stat.MAX_MP)).JSround(); } }

	/// <summary>
	/// Fractional level used for progress display: level 2 with 150 experience against a threshold
	/// of 300 gives 2.5.
	/// </summary>
	public float prlevel { get { return core.level + (core.experience / (GetExpLevel(core.level)*1f)); } }


	/// <summary>
	/// Maps a resource to its attribute name, with the "max_" prefix for its maximum, and resolves
	/// it through GetStat.
	/// </summary>
	public int GetResource(UnitResource resource, bool max = false)
	{
		string atr = resource.ToString();
		if (max)
			atr = "max_" + atr;
		return GetStat(atr);
	}

	public int GetStat(string atr)
	{
		Stat stat = Stats.FromAtr(atr);
		return GetStat(stat);
	}

	/// <summary>
	/// Must be called after anything feeds a new value into GetStat, or GetStat keeps returning the
	/// cached result.
	/// </summary>
	public void OnAnyStatChanged()
	{
		cachedStats.Clear();
	}

	/// <summary>
	/// Resources, experience, level and CT are read directly and never cached. Other stats are
	/// summed as job, then gear if includeGears is true, then temporary, then permanent buffs, plus
	/// 100 for MAX_CT. Talents are applied to that sum before rounding and caching.
	/// </summary>
	public int GetStat(Stat stat, bool includeGears = true, bool fixWeapon = false)
	{
		if (stat == Stat.HP)
			return HP;
		if (stat == Stat.AP)
			return AP;
		if (stat == Stat.MP)
			return MP;
		if (stat == Stat.EXP)
			return core.experience;
		if (stat == Stat.MAX_EXP)
			return GetExpLevel(core.level);
		if (stat == Stat.LEVEL)
			return core.level;
		if (stat == Stat.CT)
			return battleData.ct;

		string key = Stats.FromStat(stat);

		if (includeGears)
			key += "-ig";

		if (fixWeapon)
			key += "-fw";

		int value;

		if (cachedStats.TryGetValue(key, out value) == false)
		{
			float bonus = 0;

			if (stat == Stat.MAX_CT)
				bonus += 100;
			bonus += GetStatJob(stat);

			if (includeGears)
				bonus += GetStatGears(stat);

			bonus += GetStatTemp(stat);
			bonus += GetStatPerm(stat);

			bonus = AdjustStatTalents(stat, bonus, fixWeapon);

			value = bonus.JSround();

			cachedStats[key] = value;
		}

		
		

		return value;
	}

	/// <summary>
	/// Non-playable units that were not summoned by a playable unit get 0.95 per level from their
	/// own level up to 10. Level 8 gives 0.95³ ≈ 0.857, and levels above 10 give 1.
	/// </summary>
	public float GetNoobMultiplier()
	{
		if(job?.playable == 1) // Backup
			return 1;

		if (core.summoner_id.HasValue && BattleController.Get().GetUnitById(core.summoner_id.Value)?.job?.playable == 1) // Summoned by Player
			return 1;

		int level = core.level;
		float result = 1f;
		for (int j = level; j <= 10; j++)
			result *= 0.95f;
		return result;
	}

	/// <summary>
	/// The talent definition for the stat decides the mode: a percent talent of 10 turns a sum of
	/// 50 into 55, while a flat talent adds its value.
	/// </summary>
	public float AdjustStatTalents(Stat stat, float sum, bool fixWeapon = false)
	{
		float stat_talent = GetTalentValue(stat);
		if (stat_talent == 0)
			return sum;

		if (Client.DB.unit_talent.Find(x => x.stat == stat).percent == true)
			sum *= (1f + stat_talent / 100f);
		else
			sum += stat_talent;

		return sum;
	}

	/// <summary>
	/// The attribute name is upper-cased before the Stat lookup, so job suffixes like "vit"
	/// resolve.
	/// </summary>
	public void SetStatJob(string atr, int value)
	{
		if (liveStats == null)
			return;

		Stat stat = Stats.FromAtr(atr.ToUpper());
		liveStats.Include(stat, value);
	}

	public float GetStatJob(Stat stat)
	{
		if (liveStats == null)
			return 0;

		return liveStats.Get(stat, 0);
	}

	public float GetStatGears(Stat stat)
	{
		if (statsGears == null)
			return 0;

		return statsGears.Get(stat, 0);
	}

	public float GetStatTemp(Stat stat)
	{
		if (tempStats == null)
			return 0;

		return tempStats.Get(stat, 0);
	}

	public float GetStatPerm(Stat stat)
	{
		if (permStats == null)
			return 0;

		return permStats.Get(stat, 0);
	}

	/// <summary>
	/// Adds up the values of status effects that target the stat; GetStat does not include this
	/// total.
	/// </summary>
	public float GetStatSE(Stat stat)
	{
		int bonus = 0;
		seList.ForEach(se =>
		{
			if (se.IsStat(stat))
				bonus += se.value;
		});
		return bonus;
	}


	/// <summary>
	/// Previews STR, DEX, INT and SPR as if the given item were worn. When isolatedStats is false
	/// it returns the current full values. When true it sums job, temporary, permanent and the
	/// item's own stats, then adds bonuses from every gear whose item type differs from the item's.
	/// Talents are not included in the preview.
	/// </summary>
	public Stats GetIsolatedStats(Item item, bool isolatedStats)
	{
		Stats isolated = new Stats();

		List<Stat> changingStats = new Stat[] {
			Stat.STR,
			Stat.DEX,
			Stat.INT,
			Stat.SPR
		}.ToList();

		if (!isolatedStats)
		{
			changingStats.ForEach(stat => {
				isolated[stat] = GetStat(stat, true, false);
			});

			return isolated;
		}

		changingStats.ForEach(stat => {
			isolated.Include(stat, GetStatJob(stat));

			isolated.Increase(stat, GetStatTemp(stat));

			isolated.Increase(stat, GetStatPerm(stat));

			isolated.Increase(stat, item.GetStat(stat));
		});

		gears.ForEach(gear => {
			// Skips the gear of the same type, since the previewed item takes its place.
			if (gear.pItem.item.core.type == item.core.type)
				return;

			RegisterBonuses(gear.pItem.item, isolated);
		});


		return isolated;
	}


	#region COMBAT

	public void SetCT(int ct)
	{
		battleData.ct = ct;
	}

	/// <summary>
	/// Returns the element that opposes the job's element. For an element that is not in the table,
	/// the out value is the enum's default.
	/// </summary>
	public CoreElement GetConflictElement()
	{
		if (job == null)
			return CoreElement.NONE;

		CoreElement conflict_color;
		elementConflict.TryGetValue(job.element, out conflict_color);
		return conflict_color;
	}

	/// <summary>
	/// Returns −1 when the source matches the job's element, +1 when it is the opposing element,
	/// and 0 otherwise or when either side has no element.
	/// </summary>
	public float GetElementResult(CoreElement source)
	{
		if (job == null)
			return 0f;

		if (source == CoreElement.NONE)
			return 0f;
		if (job.element == CoreElement.NONE)
			return 0f;

		if (source == job.element)
			return -1f;

		if (source == elementConflict[job.element])
			return 1f;

		return 0f;
	}

	/// <summary>
	/// Scales the matchup to ±20%: a fire unit hit by water gets 0.2, and a friendly source flips
	/// the sign.
	/// </summary>
	public float GetConflict(CoreElement source, bool isFriendly = false)
	{
		float result = (GetElementResult(source) * 0.20f);
		if (isFriendly)
			result *= -1;
		return result;
	}

	/// <summary>
	/// A quarter of the conflict value, so that fire-versus-water case gives 0.05.
	/// </summary>
	public float GetConflictHit(CoreElement source)
	{
		return GetConflict(source) / 4f;
	}

	/// <summary>
	/// Sums the empower effect values for the element as percentages; two effects of 10 give 0.2.
	/// </summary>
	public float GetEmpowered(CoreElement source)
	{
		float result = 0f;
		foreach (StatusEffect se in seList)
		{
			if (se.IsEmpower(source))
				result += (se.value);
		}
		return result / 100f;
	}

	public float GetEmpoweredHit(CoreElement source)
	{
		return GetEmpowered(source) / 4f;
	}

	/// <summary>
	/// Picks MP only when MAX_MP is strictly larger; a tie returns "ap".
	/// </summary>
	public string GetMainResourceType()
	{
		int max_ap = GetStat(Stat.MAX_AP);
		int max_mp = GetStat(Stat.MAX_MP);
		if (max_ap < max_mp)
			return "mp";
		return "ap";
	}

	#endregion

	#region TALENTS
	/// <summary>
	/// Recomputes unspent points from level minus each talent's total cost, skipping talent ids
	/// missing from the database, then clears the stat cache because talents affect GetStat.
	/// </summary>
	public void UpdateTalentPoints()
	{
		if (core.talents == null)
			return;

		talent_points = core.level;

		foreach (KeyValuePair<int, int> kp in core.talents)
		{
			int talent_id = kp.Key;
			int current_rank = kp.Value;
			var talent = Client.DB.unit_talent.Find(x => x.id == talent_id);
			if (talent == null)
				continue;

			int talent_points_cost = GetTalentTotalCost(talent);

			talent_points -= talent_points_cost;
		}
		OnAnyStatChanged();
	}

	public int GetTalentCurrentRank(int talent_id)
	{
		if (core.talents == null)
			return 0;

		int atrank;
		if (!core.talents.TryGetValue(talent_id, out atrank))
			return 0;

		return atrank;
	}

	/// <summary>
	/// Adds value × rank for every owned talent that targets the stat; a rank-3 talent with value 2
	/// adds 6.
	/// </summary>
	public float GetTalentValue(Stat stat)
	{
		if (core.talents == null)
			return 0;

		float result = 0;

		foreach (KeyValuePair<int, int> keypair in core.talents)
		{
			DefUnitTalent talent = Client.DB.unit_talent.Find(x => x.id == keypair.Key);
			if (talent.stat == stat)
			{
				result += (talent.value * keypair.Value);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the cost of moving up from atrank, or −1 once the talent is at its maximum rank. A
	/// base-cost-2 talent at rank 1 costs 5 to reach rank 2.
	/// </summary>
	public int GetTalentUpCost(DefUnitTalent config, int atrank = -1)
	{
		int basecost = config.cost;

		if (atrank < 0)
			atrank = GetTalentCurrentRank(config.id);

		if (atrank >= config.ranks)
			return -1;

		if (talentUpcost.ContainsKey(basecost))
			return talentUpcost[basecost][atrank];

		return basecost;
	}

	/// <summary>
	/// Sums the costs of ranks 0 through current−1; a base-cost-1 talent at rank 2 has cost 1 + 3 =
	/// 4.
	/// </summary>
	public int GetTalentTotalCost(DefUnitTalent config)
	{
		int cost = 0;
		int atrank = GetTalentCurrentRank(config.id);

		if (atrank == 0)
			return 0;

		for (int rank = 0; rank < atrank; rank++)
			cost += GetTalentUpCost(config, rank);

		return cost;
	}

	/// <summary>
	/// Fails silently when the talent is at its maximum rank or the next rank costs more than the
	/// unspent points.
	/// </summary>
	public WsFallbackData AddTalent(DefUnitTalent talent)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		int cost = GetTalentUpCost(talent);
		bool nomoretalents = GetTalentCurrentRank(talent.id) >= talent.ranks;
		bool notenoughpoints = cost > talent_points;

		if (nomoretalents || notenoughpoints)
		{
			result.status = false;
			result.silent = true;
			return result;
		}

		// The first purchase creates the entry at 0 so that the increment gives rank 1.
		if (!core.talents.ContainsKey(talent.id))
			core.talents[talent.id] = 0;

		core.talents[talent.id]++;
		UpdateTalentPoints();

		return result;
	}

	/// <summary>
	/// Fails silently when the talent has no ranks; otherwise removes one rank and refunds through
	/// UpdateTalentPoints.
	/// </summary>
	public WsFallbackData RemoveTalent(DefUnitTalent talent)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		if (GetTalentCurrentRank(talent.id) <= 0)
		{
			result.status = false;
			result.silent = true;
			return result;
		}

		core.talents[talent.id]--;
		UpdateTalentPoints();

		return result;
	}
	#endregion

	#region ANIMATIONS
	public void SetSpriteState(string state)
	{
		sprCtrl.SetStateAnimated(state);
	}

	public void SetSpriteFacing(string code)
	{
		if (sprCtrl != null)
			sprCtrl.SetFacing(code);
	}

	public string GetFacing()
	{
		return sprCtrl.facing;
	}
	#endregion

	#region SKILLS
	/// <summary>
	/// Lists the card ids of the skills on each equipped item first, then the card id of every
	/// entry in skills.
	/// </summary>
	public List<int> GetOrderedIds()
	{
		List<int> orderedIds = new List<int>();

		gears.ForEach(gear =>
		{
			gear.pItem.item.skills.ConvertAll(itemcard => itemcard.core.card_id).ForEach(id =>
			{
				orderedIds.Add(id);
			});
		});

		skills.ForEach(skill =>
		{
			orderedIds.Add(skill.card.core.id);
		});

		return orderedIds;
	}

	/// <summary>
	/// Rebuilds skills from scratch. Gear is sorted by slot so that gear skills appear in slot
	/// order, followed by job skills in their configured order at the unit's card rank.
	/// </summary>
	public void SetupSkills()
	{
		skills.Clear();

		gears.Sort((a, b) => (int)a.slot - (int)b.slot);

		gears.ForEach(gear =>
		{
			Item item = gear.pItem.item;

			item.skills.ForEach(itemCard =>
			{
				// Ability Skills
				UnitSkill uSkill = new UnitSkill(SkillType.GEAR, item.core.type, itemCard.card);
				skills.Add(uSkill);
			});
		});

		List<DefJobSkill> unitSkills = Client.DB.job_skill.FindAll(x => x.job_id == job.id);
		unitSkills.Sort((a, b) => a.order - b.order);
		unitSkills.ForEach(x =>
		{
			Card classCard = new Card().LoadFrom(x.card_id, GetCardRank(x.card_id));
			ApplyJobSkillCodeVariant(classCard, x);
			classCard.SetUnit(this);
			skills.Add(new UnitSkill(SkillType.CLASS, classCard));
		});

	}

	/// <summary>
	/// Finds the job skill entry for this card and job and applies its code variant; nothing
	/// happens without a job.
	/// </summary>
	public void ApplyJobSkillCodeVariant(Card card, int card_id)
	{
		if (job == null)
			return;

		DefJobSkill jobSkill = Client.DB.job_skill.Find(x => x.job_id == job.id && x.card_id == card_id);
		ApplyJobSkillCodeVariant(card, jobSkill);
	}

	private void ApplyJobSkillCodeVariant(Card card, DefJobSkill jobSkill)
	{
		// A missing card, missing job skill or empty variant leaves the card code as it is.
		if (card?.core == null || string.IsNullOrEmpty(jobSkill?.code_variant))
			return;

		card.core.code = jobSkill.code_variant;
	}

	public List<UnitSkill> GetSkillsByType(SkillType skill_type)
	{
		return skills.FindAll(uSkill => uSkill.skill_type == skill_type);
	}

	public UnitSkill GetSkillByCardId(int card_id)
	{
		return skills.Find(x => x.card.core.id == card_id);
	}

	/// <summary>
	/// A null list keeps the existing deck cards.
	/// </summary>
	void SetupCards(List<DefPlayerUnitCard> list)
	{
		if (list == null)
			return;
		MyPlayer myself = MyPlayer.Get();
		puCards = list.ConvertAll(raw => new PlayerUnitCard(this, raw));
	}

	public bool HasPlayerCard(int player_card_id)
	{
		return puCards.Exists(x => x.core.id == player_card_id);
	}

	public bool HasPlayerCard(PlayerCard pCard)
	{
		return HasPlayerCard(pCard.core.id);
	}

	public bool HasCard(PlayerCard pCard)
	{
		// Matches by card id and rank, unlike HasPlayerCard, which matches the player card record
		// id.
		return puCards.Exists(x => x.core.card_id == pCard.core.card_id && x.core.rank == pCard.core.rank);
	}

	public PlayerUnitCard GetCardByCardId(int card_id, SkillType skill_type)
	{
		return GetCardsByCardId(card_id, skill_type).FirstOrDefault();
	}

	public List<PlayerUnitCard> GetCardsByCardId(int card_id, SkillType skill_type)
	{
		return puCards.FindAll(x => x.core.card_id == card_id && x.core.skill_type == skill_type);
	}

	/// <summary>
	/// Counts against MyUnitsController.maxCards; adding 3 cards to a deck of 28 with a maximum of
	/// 30 fails.
	/// </summary>
	private WsFallbackData CheckMaxDeckSize(int qty = 1)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		if (currentDeckSize + qty > MyUnitsController.maxCards)
		{
			result.status = false;
			result.error = "$unit_deck_maxsize";
			return result;
		}

		return result;
	}

	/// <summary>
	/// Consumable cards are excluded from the deck size.
	/// </summary>
	public int currentDeckSize {
		get
		{
			return puCards.FindAll(puCard => !puCard.card.isConsumable).Count;
		}
	}

	/// <summary>
	/// Finds the deck card by its key. On failure it logs every deck key to help trace the
	/// mismatch.
	/// </summary>
	private WsFallbackData CheckSkillExist(Card card)
	{
		Debug.Log("[UnitCardsListing] CheckSkillExist " + card.key);
		WsFallbackData result = new WsFallbackData() { status = true };
		PlayerUnitCard toUnequip = puCards.Find(x => x.key == card.key);
		if (toUnequip == null)
		{
			result.status = false;
			result.error = "$skill_not_found";
			result.silent = true;
			for(int i = 0; i < puCards.Count; i++)
			{
				Debug.Log("[UnitCardsListing] CheckSkillExist puCard " + puCards[i].key);
			}
		}
		result.puCard = toUnequip;
		return result;
	}

	/// <summary>
	/// A negative limit means unlimited. Otherwise the count for this card and rank must stay below
	/// the limit; with a limit of 2 and 2 already present, the add fails silently.
	/// </summary>
	private WsFallbackData CheckCardLimit(Card card, int? rank = null)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		int cardlimit = GetCardLimit(card, rank);

		if (cardlimit < 0)
			return result;

		if (GetCardCount(card.core.id, rank ?? card.rank) >= cardlimit)
		{
			result.status = false;
			result.error = "$deck_max_samecard";
			result.silent = true;
			return result;
		}

		return result;
	}

	/// <summary>
	/// Applies only to grimoire cards, and it records the change on the player's card through
	/// CountEquipped when it passes. For that reason it runs as the last check before the deck
	/// actually changes.
	/// </summary>
	private WsFallbackData CheckNewAmountGrimoire(int card_id, int rank, int increment)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		if (GetCardSkillType(card_id) != SkillType.GRIMORY)
			return result;

		PlayerCard pCard = MyPlayer.Get().GetPCardByCardIdRank(card_id, rank);

		if (pCard == null)
		{
			result.status = false;
			result.error = "$pcard_not_found";
			return result;
		}

		if (GetCardCount(card_id, rank) + increment < 0)
		{
			result.status = false;
			result.error = "$pcard_not_enough";
			return result;
		}

		pCard.CountEquipped(this.core.id, increment);

		return result;
	}

	/// <summary>
	/// Gear cards require the card to be among the current gear skills and within its limit. Values
	/// are calculated for this unit once the card is added.
	/// </summary>
	public WsFallbackData EquipCardGear(Card card)
	{
		SkillType skill_type = SkillType.GEAR;
		int card_id = card.core.id;

		WsFallbackData result = CheckMaxDeckSize();
		if (!result.status)
			return result;

		if (GetSkillsByType(skill_type).Find(x => x.card_id == card_id) == null)
		{
			result.status = false;
			result.error = "$skill_not_found";
			return result;
		}

		result = CheckCardLimit(card);
		if (!result.status)
			return result;

		PlayerUnitCard puCard = new PlayerUnitCard(this, card_id, skill_type, card.rank);

		result.puCard = puCard;
		result.card = puCard.card;

		puCards.Add(puCard);

		puCard.card.CalculateValuesFor(this);

		return result;
	}

	/// <summary>
	/// Adds qty copies at once. The returned result points at the last copy added. Rank 0 means the
	/// class card has not been learned.
	/// </summary>
	public WsFallbackData EquipCardClass(Card card, int qty)
	{
		SkillType skill_type = SkillType.CLASS;
		int card_id = card.core.id;
		int rank = card.rank;

		WsFallbackData result = CheckMaxDeckSize(qty);
		if (!result.status)
			return result;

		if (rank == 0)
		{
			result.status = false;
			result.silent = true;
			result.error = "$SKILL_norank";
			return result;
		}

		for(int i = 0; i < qty; i++)
		{
			PlayerUnitCard puCard = new PlayerUnitCard(this, card_id, skill_type, rank);
			result.puCard = puCard;
			result.card = puCard.card;

			puCards.Add(puCard);
		}

		return result;
	}

	public WsFallbackData EquipCardGrimoire(Card card)
	{
		SkillType skill_type = SkillType.GRIMORY;
		int card_id = card.core.id;
		int rank = card.rank;

		WsFallbackData result = CheckMaxDeckSize();
		if (!result.status)
			return result;

		result = CheckCardLimit(card);
		if (!result.status)
			return result;

		result = CheckNewAmountGrimoire(card_id, rank, +1);
		if (!result.status)
			return result;

		PlayerUnitCard puCard = new PlayerUnitCard(this, card_id, skill_type, rank);

		result.puCard = puCard;
		result.card = puCard.card;

		puCards.Add(puCard);

		return result;
	}

	/// <summary>
	/// Removes one copy by key. For grimoire cards, CheckNewAmountGrimoire also decrements the
	/// player's equipped count, and it returns a fresh result, so the found card is copied back
	/// into it.
	/// </summary>
	public WsFallbackData UnequipCardGeneric(Card card)
	{
		int card_id = card.core.id;

		WsFallbackData result = CheckSkillExist(card);
		if (!result.status)
			return result;

		PlayerUnitCard toUnequip = result.puCard;

		result = CheckNewAmountGrimoire(card_id, card.rank, -1);

		if (!result.status)
			return result;

		result.puCard = toUnequip;
		result.card = toUnequip.card;

		puCards.Remove(result.puCard);

		return result;
	}

	/// <summary>
	/// Removes the first matching deck card. For grimoire cards it also decrements the equipped
	/// count on the player's card when that card exists.
	/// </summary>
	public WsFallbackData UnequipCard(int card_id, SkillType skill_type)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		PlayerUnitCard puCard = GetCardByCardId(card_id, skill_type);

		if (puCard == null)
		{
			result.status = false;
			result.silent = true;
			return result;
		}

		puCards.Remove(puCard);

		if (skill_type == SkillType.GRIMORY)
		{
			PlayerCard pCard = MyPlayer.Get().GetPCardByCardIdRank(card_id, puCard.core.rank);
			if (pCard != null)
				pCard.CountEquipped(this.core.id, -1);
		}

		

		return result;
	}

	/// <summary>
	/// Repeats until UnequipCard finds no more matches, removing every copy.
	/// </summary>
	public void UnequipCards(int card_id, SkillType skill_type)
	{
		bool loop = true;
		while (loop)
		{
			WsFallbackData result = UnequipCard(card_id, skill_type);
			loop = result.status;
		}
	}

	/// <summary>
	/// Rebuilds skills after gear has been removed, groups GEAR deck cards by card id, and trims
	/// each group down to its rank-1 limit. With 3 copies and a limit of 2, one copy is removed,
	/// always the earliest in the list. Returns the removed cards so EquipItem can replace them.
	/// </summary>
	private List<PlayerUnitCard> RemoveCardsAfterRemovingGear()
	{
		Debug.Log("RemoveCardsAfterUnequip()");
		this.SetupSkills();

		Dictionary<Card, int> equipped = new Dictionary<Card, int>();

		puCards.ForEach(puCard => {
			SkillType skill_type = puCard.core.skill_type;
			// Reuses the Card already used as a key for the same id, so copies with different Card
			// objects are counted together.
			Card card = equipped.Keys.FirstOrDefault(c => c.core.id == puCard.core.card_id) ?? puCard.card;

			if (skill_type != SkillType.GEAR)
				return;


			if (!equipped.ContainsKey(card))
				equipped[card] = 0;

			equipped[card]++;
		});
		List<PlayerUnitCard> removedCards = new List<PlayerUnitCard>();

		foreach (var keypair in equipped)
		{
			Card card = keypair.Key;
			int qty = keypair.Value;

			int limit = this.GetCardLimit(card, 1);

			if (limit < 0)
				continue;

			while (qty > limit)
			{
				PlayerUnitCard ptoRemove = puCards.Find(c => c.core.card_id == card.core.id);
				Debug.Log("removing " + ptoRemove.key + " " + ptoRemove.card.name);
				puCards.Remove(ptoRemove);
				removedCards.Add(ptoRemove);
				qty--;
			}
		}

		return removedCards;
	}

	/// <summary>
	/// Card keys take the form "card_id.rank".
	/// </summary>
	public int GetCardCount(int card_id, int rank)
	{
		return GetCardCount($"{card_id}.{rank}");
	}

	/// <summary>
	/// Skills take priority; a card that only exists in the player's collection is a grimoire card.
	/// </summary>
	public SkillType GetCardSkillType(int card_id)
	{
		var uSkill = skills.Find(sk => sk.card_id == card_id);
		if (uSkill != null)
			return uSkill.skill_type;

		if (MyPlayer.Get().GetPCardByCardId(card_id) != null)
			return SkillType.GRIMORY;

		return SkillType.UNDEFINED;
	}

	/// <summary>
	/// When no rank is given in the key, rank 1 is assumed. A gear card provided by a consumable
	/// item is counted by the player's item quantity instead of by deck copies.
	/// </summary>
	public int GetCardCount(string key)
	{
		string[] keys = key.Split('.');
		int card_id = int.Parse(keys[0]);
		int rank = (keys.Length > 1) ? int.Parse(keys[1]) : 1;
		SkillType skill_type = GetCardSkillType(card_id);


		// Check if should consider consumables
		if (skill_type == SkillType.GEAR)
		{
			int consumable_item_id = gears.ConvertAll(gear => gear.pItem.item).FindAll(item => item.skills.Exists(skill => skill.core.card_id == card_id && skill.core.rank == rank)).ConvertAll(item => item.core.id).Find(id => Client.DB.item.Find(x => x.id == id).type == ItemType.GCONSUMABLE);

			// List<int>.Find returns 0 when nothing matches, so 0 means no consumable provides the
			// card.
			if (consumable_item_id != 0)
			{
				PlayerItem pItem = MyPlayer.Get().GetItemByItemId(consumable_item_id);
				return pItem.core.qty;
			}
		}

		return puCards.FindAll(x => x.key == key).Count;
	}

	/// <summary>
	/// Class cards return −1, meaning unlimited. Gear cards return −2 when a consumable provides
	/// them; otherwise the sum of max_card over the items providing them, or −1 when that sum is 0.
	/// Grimoire cards return the player's available amount, and everything else returns 0.
	/// </summary>
	public int GetCardLimit(Card card, int? rank = null)
	{
		int card_id = card.core.id;
		int crank = rank ?? card.rank;

		SkillType skill_type = this.GetCardSkillType(card_id);
		if (skill_type == SkillType.CLASS)
			return -1;

		if (skill_type == SkillType.GEAR)
		{
			var item_ids = gears.ConvertAll(gear => gear.pItem.item).FindAll(item => item.skills.Exists(skill => skill.core.card_id == card_id)).ConvertAll(item => item.core.id);
			
			if (item_ids.Exists(id => Client.DB.item.Find(x => x.id == id).type == ItemType.GCONSUMABLE))
				return -2;

			int qtMax = 0;
			item_ids.ForEach(item_id => {
				var itemcard = Client.DB.item_card.Find(x => x.item_id == item_id && x.card_id == card_id);
				qtMax += itemcard.max_card;
			});

			if (qtMax == 0)
				return -1;

			return qtMax;
		}

		if (skill_type == SkillType.GRIMORY)
		{
			PlayerCard pCard = MyPlayer.Get().GetPCardByCardIdRank(card_id, crank);
			if (pCard != null)
				return pCard.GetAmountAvailableTo(this);

			return 0;
		}

		return 0;
	}
	#endregion

	#region UNIT CARDS RANK
	/// <summary>
	/// Summons always use rank 1; an unranked card returns 0.
	/// </summary>
	public int GetCardRank(int card_id)
	{
		if (core.summon)
			return 1;

		int rank;

		core.ranks.TryGetValue(card_id, out rank);

		return rank;
	}

	/// <summary>
	/// Per-rank prices: rank 1 costs 1, rank 2 costs 3, rank 3 costs 5. Any other rank is priced at
	/// int.MaxValue so it can never be afforded.
	/// </summary>
	public int GetRankCost(int rank)
	{
		if (rank == 1) return 1;
		if (rank == 2) return 3; //1 + 2
		if (rank == 3) return 5; // 3 + 2
		return int.MaxValue;

	}

	/// <summary>
	/// Sums the prices from the rank above the current one up to the goal; from 1 to 3 it is 3 + 5
	/// = 8.
	/// </summary>
	public int GetRankCost(int card_id, int rank_goal)
	{
		int sum = 0;
		int currank = GetCardRank(card_id);
		for (int r = currank + 1; r <= rank_goal; r++)
			sum += GetRankCost(r);
		return sum;
	}

	public WsFallbackData AddCardRank(Card card)
	{
		int card_id = card.core.id;

		WsFallbackData result = new WsFallbackData() { status = true };

		int currank = GetCardRank(card_id);

		int newrank = currank + 1;

		// Ranks above 1 need a card_rank definition at or above the new rank.
		if (newrank > 1 && !Client.DB.card_rank.Exists(x => x.card_id == card_id && x.rank >= newrank))
		{
			result.status = false;
			result.silent = true;
			return result;
		}


		// Only the next rank's price is compared; going from rank 1 to 2 needs at least 3 rank
		// points.
		if (GetRankCost(card_id, newrank) > rank_points)
		{
			result.status = false;
			result.silent = true;
			return result;
		}


		if (!core.ranks.ContainsKey(card_id))
			core.ranks[card_id] = 0;

		core.ranks[card_id]++;
		
		UpdateRankPoints();

		return result;
	}

	/// <summary>
	/// Fails silently at rank 0. When the rank drops to 0, every CLASS copy of the card is removed
	/// from the deck.
	/// </summary>
	public WsFallbackData RemoveCardRank(Card card)
	{
		WsFallbackData result = new WsFallbackData() { status = true };

		int card_id = card.core.id;

		int currank = GetCardRank(card_id);

		if (currank <= 0)
		{
			result.status = false;
			result.silent = true;
			return result;
		}

		core.ranks[card_id]--;

		UpdateRankPoints();
		
		if (core.ranks[card_id] <= 0)
		{
			// Remover todas as cartas deste tipo do deck
			this.UnequipCards(card_id, SkillType.CLASS);
		}

		return result;
	}

	/// <summary>
	/// Rank points equal the level minus the cumulative price of each card's ranks; a card at rank
	/// 2 uses 1 + 3 = 4.
	/// </summary>
	public void UpdateRankPoints()
	{
		if (core.ranks == null)
			return;

		rank_points = core.level;

		foreach (KeyValuePair<int, int> kp in core.ranks)
		{
			int currank = kp.Value;
			for (int rank = 1; rank <= currank; rank++)
				rank_points -= GetRankCost(rank);
		}
	}

	#endregion

	#region PERM BUFFS
	/// <summary>
	/// Converts the saved attribute-to-value map into PermBuff entries, then rebuilds permStats.
	/// </summary>
	private void SetupPermBuffs()
	{
		permBuffs.Clear();

		if (core.perm_buffs != null)
		{
			foreach (KeyValuePair<string, int> kp in core.perm_buffs)
			{
				Stat stat = Stats.FromAtr(kp.Key);
				int value = kp.Value;


				PermBuff permBuff = new PermBuff(stat, value);

				permBuffs.Add(permBuff);
			}
		}

		RefreshPermAttrs();
	}

	/// <summary>
	/// Merges into the existing buff for the stat, so repeated uses stack into one entry.
	/// </summary>
	private void IncreasePermBuff(Stat stat, int value)
	{
		PermBuff pb = permBuffs.Find(x => x.stat == stat);
		if (pb == null)
		{
			pb = new PermBuff(stat, 0);
			permBuffs.Add(pb);
		}
		pb.value += value;
		RefreshPermAttrs();
	}

	public void RefreshPermAttrs()
	{
		permStats.Clear();
		permStats.AppendUnit(this);
		permBuffs.ForEach(permBuff =>
		{
			permStats.Increase(permBuff.stat, permBuff.value);
		});
	}

	#endregion


	#region TEMPORARY

	/// <summary>
	/// Recreates one TempBuff per saved item id with its remaining duration, then rebuilds
	/// tempStats.
	/// </summary>
	private void SetupTempBuffs()
	{
		tempBuffs.Clear();

		foreach (KeyValuePair<int, int> kp in core.temp_buffs)
		{
			int item_id = kp.Key;
			int duration = kp.Value;

			DefItem iBuff = Client.DB.item.Find(x => x.id == item_id);
			List<DefItemEffect> effects = Client.DB.item_effect.FindAll(x => x.item_id == item_id);

			TempBuff tempBuff = new TempBuff(iBuff, duration);

			tempBuffs.Add(tempBuff);
		}

		RefreshTempAttrs();
	}

	public void RefreshTempAttrs()
	{
		tempStats.Clear();
		tempStats.AppendUnit(this);
		tempBuffs.ForEach(tb =>
		{
			tb.effects.ForEach(fx =>
			{
				Stat stat = Stats.FromAtr(fx.atr);
				tempStats.Increase(stat, fx.value);
			});
		});
	}
	#endregion

	#region GEARS
	/// <summary>
	/// Ignores empty slots, items the player no longer has, and items that are neither gear nor
	/// recovery items. Without a MyPlayer instance no gear is loaded.
	/// </summary>
	private void SetupGear()
	{
		MyPlayer myself = MyPlayer.Get();

		gears.Clear();

		if (myself != null && core.gears != null)
		{
			foreach (KeyValuePair<ItemSlot, int> kp in core.gears)
			{
				ItemSlot slot = kp.Key;
				int item_id = kp.Value;

				if (item_id == 0)
				{
					continue;
				}

				PlayerItem pItem = myself.GetItemById(item_id);

				if (pItem == null)
					continue;

				if (pItem.item.core.category != ItemCategory.GEAR && pItem.item.core.type != ItemType.RECOVER)
					continue;
				
				gears.Add(new EquippedItem(slot, pItem));
			}
		}

		RefreshStatGears();
	}

	/// <summary>
	/// WEAPON starts at 0. All gear bonuses are registered before any weapon damage is added.
	/// </summary>
	private void RefreshStatGears()
	{
		statsGears = new Stats();
		statsGears.AppendUnit(this);
		statsGears.Include(Stat.WEAPON, 0);
		gears.ForEach(gear => RegisterBonuses(gear.pItem.item));

		gears.ForEach(gear => RegisterDamage(gear.pItem.item));
	}

	/// <summary>
	/// Writes into statsGears by default; GetIsolatedStats passes its own preview Stats instead.
	/// </summary>
	private void RegisterBonuses(Item item, Stats statsTo = null)
	{
		if (statsTo == null)
			statsTo = this.statsGears;

		Dictionary<Stat, float> bonus_gear = item.GetGearStats(null);

		foreach (KeyValuePair<Stat, float> keypair in bonus_gear)
			statsTo.Increase(keypair.Key, keypair.Value);
	}

	private void RegisterDamage(Item item)
	{
		int damage = item.CalculateDamage(this);
		if (damage > 0)
			statsGears.Increase(Stat.WEAPON, damage);
	}

	public EquippedItem GetEquipped(ItemSlot itemSlot)
	{
		return gears.Find(x => x.slot == itemSlot);
	}

	/// <summary>
	/// Clears the target slot first and keeps the cards that were dropped, and a two-handed item
	/// also clears HAND2. Each dropped card is then replaced with a rank-1 copy of the new item's
	/// first skill, unless the item is a consumable or has no skills.
	/// </summary>
	public void EquipItem(ItemSlot itemSlot, PlayerItem pItem)
	{
		List<PlayerUnitCard> removedCards = this.UnequipItem(GetEquipped(itemSlot));

		EquippedItem gear = new EquippedItem(itemSlot, pItem);

		if (pItem.item.core.twohanded == true)
		{
			var hand2 = GetEquipped(ItemSlot.HAND2);
			if (hand2 != null)
			{
				UnequipItem(hand2);
			}
		}

		gears.Add(gear);

		pItem.core.equipped_unit_id = core.id;

		if (!pItem.gConsumable && pItem.item.skills.Count > 0)
		{
			foreach (PlayerUnitCard removedCard in removedCards)
			{
				// Each dropped card is replaced with the new item's first skill at rank 1.
				ItemCard itemcard = pItem.item.skills[0];
				PlayerUnitCard puCard = new PlayerUnitCard(this, itemcard.core.card_id, SkillType.GEAR, 1);
				Debug.Log("replacing with " + puCard.key + " " + puCard.card.name);
				puCards.Add(puCard);
			}
		}

		RefreshValues();
	}

	/// <summary>
	/// Clears the item's owner, removes it, prunes deck cards that exceed the new gear limits, and
	/// refreshes values. A null gear returns an empty list.
	/// </summary>
	public List<PlayerUnitCard> UnequipItem(EquippedItem gear)
	{
		if (gear == null)
			return new List<PlayerUnitCard>();

		gear.pItem.core.equipped_unit_id = 0;

		gears.Remove(gear);

		List<PlayerUnitCard> removedCards = RemoveCardsAfterRemovingGear();

		
		Debug.Log($"removedCards? {removedCards.Count}");

		RefreshValues();

		return removedCards;
	}
	
	/// <summary>
	/// True when a temporary buff item would overwrite an active buff of the same subtype.
	/// </summary>
	public bool WillReplaceBuff(Item item)
	{
		return item.core.type == ItemType.BUFF_TEMP && tempBuffs.FindAll(tb => tb.item.subtype == item.core.subtype).Count > 0;
	}

	/// <summary>
	/// Returns whether anything changed. A buff item replaces any buff of the same subtype. A value
	/// item heals HP, AP and MP, grants experience, and turns any other known stat key into a
	/// permanent buff.
	/// </summary>
	public bool UseItem(Item item)
	{
		Debug.Log(job.name + " UseItem() " + item.core.name);
		if (item.ShouldCreateBuffs())
		{
			Debug.Log("-> item should create buffs");
			tempBuffs.RemoveAll(tb => tb.item.subtype == item.core.subtype);
			tempBuffs.Add(new TempBuff(item));
			RefreshTempAttrs();
			return true;
		}

		if (item.ShouldApplyValues())
		{
			Debug.Log("-> item should apply values");
			bool applied = false;

			// Life HAP + Level Up
			keysHeal.ForEach(atr =>
			{
				int value;
				if (item.effects.TryGetValue(atr, out value))
				{
					var oldvalue = GetPrXX(atr);
					TakeHeal(atr, value, -1);
					var newvalue = GetPrXX(atr);

					// A heal on a full resource leaves the fraction unchanged and does not count
					// as applied.
					if (oldvalue != newvalue)
						applied = true;
				}
			});

			int expGain;
			if (item.effects.TryGetValue("EXP", out expGain))
			{
				applied = true;
				GrantExp(expGain);
			}


			// Any other effect key that maps to a known Stat becomes a permanent buff.
			item.effects.ForEach(keypair =>
			{
				string atr = keypair.Key;
				int value = keypair.Value;
				Stat stat = Stats.FromAtr(atr);
				if (stat != Stat.NONE && stat != Stat.EXP && !keysHeal.Contains(atr))
				{
					IncreasePermBuff(stat, value);
					applied = true;
				}
			});

			Debug.Log("applied? " + applied);
			return applied;
		}

		Debug.Log("-> item effect not recognized");

		return false;
	}

	/// <summary>
	/// Levels up repeatedly while experience reaches the threshold. From level 1 with 0 experience,
	/// gaining 350 gives level 2 with 250, which is below 300. Map NPCs are refreshed only when the
	/// level changed.
	/// </summary>
	void GrantExp(int exp)
	{
		core.experience += exp;

		bool up = false;

		while (core.experience >= GetExpLevel(core.level))
		{
			core.experience -= GetExpLevel(core.level);
			core.level++;
			up = true;
		}

		if (up)
			MapController.Get().RefreshNPCs();
	}

	public bool RequiredLevel(Item item)
	{
		int reqLev = item.core.required_level;
		return core.level >= reqLev;
	}

	#endregion

	#region HEALTH


	float GetPrHP()
	{
		return GetPrXX("hp");
	}

	float GetPrAP()
	{
		return GetPrXX("ap");
	}

	float GetPrMP()
	{
		return GetPrXX("mp");
	}

	/// <summary>
	/// Current value divided by maximum, as a fraction.
	/// </summary>
	float GetPrXX(string atr)
	{
		int value = GetStat(atr);
		int max = GetStat("max_" + atr);
		return ((float)value / max);
	}

	/// <summary>
	/// Clamps the fraction to 0..1. CT is stored as an absolute value, so 0.5 with MAX_CT 100 sets
	/// ct to 50. CHANGE listeners fire on every call.
	/// </summary>
	void SetXX(string atr, float pr)
	{
		atr = atr.ToUpper();
		pr = Mathf.Clamp(pr, 0, 1);
		if (atr == "HP")
			core.pr_hp = pr;
		if (atr == "MP")
			core.pr_mp = pr;
		if (atr == "AP")
			core.pr_ap = pr;
		if (atr == "CT")
			battleData.ct = (pr * GetStat(Stat.MAX_CT)).JSround();


		FireEvent(UnitEvent.CHANGE);
	}

	public void Rest()
	{
		core.pr_hp = 1;
		core.pr_ap = 1;
		core.pr_mp = 1;
	}

	/// <summary>
	/// Outside battle, restores 2% of HP, AP and MP per call, capped at full.
	/// </summary>
	public void Regen()
	{
		if (inBattle)
			return;

		RegenXX("hp");
		RegenXX("ap");
		RegenXX("mp");
	}

	void RegenXX(string atr)
	{
		float pr = GetPrXX(atr);
		if (pr >= 1)
			return;
		else
			SetXX(atr, pr + 0.02f);
	}

	#endregion

	#region VISUAL COMPONENTS

	public void ShowMiss()
	{
		ShowFloatingText("miss", Color.white);
	}

	public void ShowBlocked()
	{
		ShowFloatingText("block", Color.white);
	}

	/// <summary>
	/// The caller supplies the resulting fraction. HP at or below 0 clears all status effects.
	/// </summary>
	public void TakeDamage(string atr, int value, float prAfter, bool visual = false, bool crit = false)
	{
		Debug.Log($"TakeDamage({atr}, {value}, {prAfter}, {visual}, {crit})");

		float before = GetPrXX(atr);

		SetXX(atr, prAfter);

		if(atr == "hp" && prAfter <= 0f)
		{
			seList.Clear();
		}

		if (visual)
		{
			ShowFloatingValue(value * -1, crit);
			ShowFloatingBar(atr, before);
		}
		
	}


	/// <summary>
	/// A negative prAfter means it is computed from the value: 30 of 60 HP healed by 15 gives 0.75.
	/// Any balloon on the unit is removed afterwards.
	/// </summary>
	public void TakeHeal(string atr, int value, float prAfter, bool visual = false, bool crit = false)
	{
		float before = GetPrXX(atr);

		if (prAfter < 0)
			prAfter = (GetStat(atr) + value)/(float) GetStat("MAX_" + atr);

		SetXX(atr, prAfter);

		if (visual)
		{
			ShowFloatingValue(value, crit);
			ShowFloatingBar(atr, before);
		}

		WorldSpaceController.RemoveEntry(this.sprCtrl?.gameObject, CanvasObjectType.BALOON);
	}

	public void ShowVanishCount(int count)
	{
		WorldSpaceController.AddBaloon(sprCtrl.gameObject, count);
	}

	public async void Vanish()
	{
		await sprCtrl.Despawn();
	}

	#endregion

	#region BONUSES
	public void ResetCardMechanics()
	{
		cardMechanics.Clear();
	}

	/// <summary>
	/// Adds the card's mods and a mechanic for its "act" or "move" main type, without duplicates.
	/// </summary>
	public void ApplyCardMechanics(BattleCard bCard)
	{
		if (bCard == null)
			return;

		if (bCard.card.core.mods != null)
		{
			bCard.card.core.mods.ForEach(this.AddCardMechanic);
		}

		if (bCard.card.core.main_type == "act")
			AddCardMechanic(CardMechanic.MAINTYPE_ACT);

		if (bCard.card.core.main_type == "move")
			AddCardMechanic(CardMechanic.MAINTYPE_MOVE);

	}

	void AddCardMechanic(CardMechanic mod)
	{
		if (cardMechanics.Contains(mod))
			return;

		cardMechanics.Add(mod);
	}

	#endregion

	/// <summary>
	/// Positive values get a "+" and the positive color; zero and negatives use the negative color.
	/// </summary>
	public void ShowFloatingValue(int value, bool crit = false)
	{
		string str = ((value > 0) ? "+" : "") + value.ToString();
		Color color = (value > 0) ? UIX.colorPositiveBright : UIX.colorNegativeBright;

		UIX.ShowFloatingTextCell(str, color, gridPos.cell, crit);
	}

	public void ShowFloatingText(string value, Color color)
	{
		UIX.ShowFloatingTextCell(value, color, gridPos.cell);
	}

	/// <summary>
	/// Unrecognized names fall back to the HP color.
	/// </summary>
	public void ShowFloatingBar(string atr, float prBefore)
	{
		float prAfter = GetPrXX(atr);
		UnitResource unitResource = UnitResource.HP;

		if (atr == "hp")
			unitResource = UnitResource.HP;
		if (atr == "ap")
			unitResource = UnitResource.AP;
		if (atr == "mp")
			unitResource = UnitResource.MP;
		if (atr == "ct")
			unitResource = UnitResource.CT;

		UIX.ShowFloatingBar(gridPos.cell, UIX.colorResources[unitResource], prBefore, prAfter);
	}
	
	public bool IsAffected(string code)
	{
		return seList.Exists(se => se.effect == code);
	}

	/// <summary>
	/// Effects without a card effect id get one from a "stat:" lookup for their icon. An existing
	/// effect with the same id is updated instead of being added twice.
	/// </summary>
	public void AddStatusEffect(ActionData act)
	{
		Debug.Log($"AddStatusEffect() id={act.id}, card_action_id={act.card_action_id}, card_effect_id={act.card_effect_id}, duration={act.duration}, value={act.value}");

		if(act.card_effect_id == 0)
		{
			//NOTE: Status Effect DOES NOT have a session representation, we will create a fake one here

			act.card_effect_id = GetFakeEffect(act);
		}


		bool removed;
		if (!UpdateStatusEffect(act, out removed))
		{
			StatusEffect se = new StatusEffect(act);
			seList.Add(se);
		}

		if(act.card_effect_id != 0)
			ShowCardEffectIcon(act.card_effect_id);
	}

	public void ShowCardEffectIcon(int card_effect_id)
	{
		if (gridPos == null)
		{
			Debug.LogWarning($"ShowCardEffectIcon({card_effect_id}) could not process. gridPos is empty.");
			return;
		}

		GridController.Get().ShowFloatingIcon(card_effect_id, gridPos.cell);
	}

	/// <summary>
	/// Returns 0 when the action has no stat or no matching effect definition exists.
	/// </summary>
	public int GetFakeEffect(ActionData act)
	{
		if (act.stat != "")
		{
			DefCardEffect sefx = Client.DB.card_effect.Find(x => x.effect == "stat:" + act.stat);
			if (sefx != null) return sefx.id;
		}
		return 0;
	}

	/// <summary>
	/// Returns false when the id is new. Otherwise it copies value, duration and dsvalue into the
	/// existing effect. A duration of 0 or less removes the effect, and a duration of exactly 0
	/// shows an expiry icon unless the action is silent.
	/// </summary>
	public bool UpdateStatusEffect(ActionData act, out bool removed)
	{
		removed = false;
		StatusEffect se = seList.Find(x => x.id == act.id);
		if (se == null) // It's a new effect
		{
			return false;
		}

		// Get fake effect for visual
		if (act.card_effect_id == 0)
		{
			act.card_effect_id = GetFakeEffect(act);
		}

		StatusEffect newse = new StatusEffect(act);
		se.value = newse.value;
		se.duration = newse.duration;
		se.dsvalue = newse.dsvalue;

		if (act.duration <= 0)
		{
			if (act.duration == 0 && !act.silent)
				GridController.Get().ShowFloatingIcon(act.card_effect_id, gridPos.cell, true);

			RemoveStatusEffect(se);
			removed = true;
		}

		return true;
	}
	
	public void RemoveStatusEffect(StatusEffect se)
	{
		seList.Remove(se);
	}

	#region HOOKS
	/// <summary>
	/// Listeners per event; each call to OnChange adds another entry, even for the same action.
	/// </summary>
	Dictionary<UnitEvent, List<System.Action>> hooks = new Dictionary<UnitEvent, List<System.Action>>();
	public void OnChange(System.Action action)
	{
		AddEventListener(UnitEvent.CHANGE, action);
	}

	public void OnChangeNot(System.Action action)
	{
		RemoveEventListener(UnitEvent.CHANGE, action);
	}


	private void AddEventListener(UnitEvent ev, System.Action action)
	{
		if (!hooks.ContainsKey(ev))
			hooks[ev] = new List<System.Action>();

		hooks[ev].Add(action);
	}

	private void RemoveEventListener(UnitEvent ev, System.Action action)
	{
		if (!hooks.ContainsKey(ev))
			return;

		hooks[ev].Remove(action);
	}

	/// <summary>
	/// Listeners must not add or remove CHANGE listeners from inside a callback, because modifying
	/// a List during foreach throws.
	/// </summary>
	private void FireEvent(UnitEvent ev)
	{
		if (!hooks.ContainsKey(ev))
			return;

		foreach (System.Action action in hooks[ev])
			action();
	}
	#endregion

	#region SLIDERS
	/// <summary>
	/// Shows the three bars as partial values against their maxima.
	/// </summary>
	public void SetSliders(SliderControlller sliderHP, SliderControlller sliderAP, SliderControlller sliderMP, bool smooth = false)
	{
		sliderHP.SetValue(HP, GetStat(Stat.MAX_HP), smooth);
		sliderHP.ShowPartial();
		sliderAP.SetValue(AP, GetStat(Stat.MAX_AP), smooth);
		sliderAP.ShowPartial();
		sliderMP.SetValue(MP, GetStat(Stat.MAX_MP), smooth);
		sliderMP.ShowPartial();
	}

	public void SetSliders(SliderControlller sliderHP, bool smooth = false)
	{
		sliderHP.SetValue(HP, GetStat(Stat.MAX_HP), smooth);
		sliderHP.ShowCurrent();
	}

	/// <summary>
	/// Upper-case resource keys that UseItem treats as heals rather than permanent buffs.
	/// </summary>
	private List<string> keysHeal = new List<string>()
	{
		"HP",
		"AP",
		"MP"
	};
	/// <summary>
	/// Active status effects, read by GetStatSE, GetEmpowered and IsAffected.
	/// </summary>
	public List<StatusEffect> seList = new List<StatusEffect>();

	#endregion

}
