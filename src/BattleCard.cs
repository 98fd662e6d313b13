/*
 * A battle card ties a card definition to its battle-time cost changes, works out its CT, resource
 * and discard costs, and decides whether its unit may cast or discard it. The constructor keeps
 * the pack, loads or rebuilds the Card, binds it to the unit and runs CheckCanCast. CheckCanCast
 * re-enables casting, runs the discard check and then four cast checks in a fixed order. Each cast
 * check returns at once if casting is already disabled, so castError comes from the first check
 * that fails. The card also holds its icon and floating tooltip, and it refreshes and destroys
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleCard : Logx {
	public PackBattleCard rawpack;
	public DefBattleCard core;
	public Card card;
	public BattleCardChanges changes;
	public PackBattleUnit summon;
	public PlayerUnit pUnit;
	public FloatingCard fCard;
	public BattleCardLocation location;
	private CardIcon cIcon;
	public int id { get { return core.id; } }
	/// <summary>
	/// Discarding costs half the CT cost, rounded down by integer division, so a CT cost of 5 gives
	/// 2. It costs nothing when there is no turn controller or discards are free.
	/// </summary>
	public int discardCost { get {
		TurnActionsController tac = TurnActionsController.Get();
		if (tac == null) return 0;
		if (tac.freeDiscard) return 0;
		return Mathf.FloorToInt(ctCost / 2);
	} }
	public int ctCost { get {
		// A free action overrides all other cost changes. A missing changes object counts as no
		// changes.
		if (changes != null && changes.freeAction) return 0;
		int value = card.core.cost_ct;
		if (changes != null) value += changes.confusionCost;
		value = System.Math.Max(0, value);
		// Halving comes after the confusion change and the clamp at zero. For example, base 3 plus
		// confusion 2 gives 5, and JSround then rounds 2.5.
		if (changes != null && changes.halfCost) return (value / 2f).JSround();
		return value;
	} }
	/// <summary>
	/// The card's own resource cost (vCost) is halved by halfCost, but confusion and free action do
	/// not touch it.
	/// </summary>
	public int xxCost { get {
		if (card == null) { Debug.Log("bCard missing card"); return 0; }
		if (changes != null && changes.halfCost) return (card.vCost / 2f).JSround();
		return card.vCost;
	} }
	public int shortcut;
	public bool hovered;
	public bool selected;
	public bool canCast;
	public bool canDiscard;
	public string castError;
	private UnitResource missingResource;
	
	/// <summary>
	/// Builds a card without a pack; rawpack and changes stay null, so Clone would throw on it.
	/// </summary>
	public static BattleCard CreateForExecution(DefBattleCard raw, BattleCardLocation bclocation, PlayerUnit playerUnit = null) {
		BattleCard bCard = new BattleCard() {
			core = raw,
			location = bclocation,
			card = new Card().LoadFrom(raw.card_id, 1)
		};
		// This binds with the third argument true, while the constructor passes false.
		bCard.card.SetUnit(playerUnit, -1, true);
		// With a null unit only the discard check runs, so canCast stays true and canDiscard
		// false.
		bCard.CheckCanCast(playerUnit);
		return bCard;
	}

	private BattleCard() {}

	public BattleCard(PackBattleCard raw, BattleCardLocation bclocation, PlayerUnit playerUnit = null) {
		// Clone rebuilds from this stored pack, while core and changes come from the argument
		// itself.
		rawpack = raw.DeepCopy();
		core = raw.core;
		changes = raw.changes;
		location = bclocation;
		pUnit = playerUnit;
		// A card serialized in the pack is preferred; otherwise the card is loaded fresh by
		// card_id.
		if (raw.card != null) {
			card = new Card().CreateFromBattleCard(raw.card);
		}
		else {
			card = new Card().LoadFrom(raw.core.card_id, 1);
		}
		// Without a unit no binding or cast check runs, so canCast and canDiscard keep their
		// default false.
		if (pUnit != null) {
			card.SetUnit(pUnit, -1, false);
			CheckCanCast(pUnit);
		}
	}
	
	/// <summary>
	/// The same unit is passed on, so the new card reruns its cast checks.
	/// </summary>
	public BattleCard Clone(BattleCardLocation newLocation) {
		return new BattleCard(rawpack.DeepCopy(), newLocation, pUnit);
	}
	
	protected override string GetKey() {
		return card.core.name;
	}
	
	public void SetShortcut(int value) {
		shortcut = value;
	}
	
	public void SetTooltip(FloatingCard floatingCard) {
		fCard = floatingCard;
	}
	
	public void HideTooltip() {
		if (fCard != null) fCard.Hide();
	}
	
	public void ToggleSelection(bool flag) {
		selected = flag;
		if (fCard != null) fCard.RequestRefresh();
	}
	
	/// <summary>
	/// The tooltip comes from the icon. When interact is false no pointer handlers are set, so
	/// clicks and hover never reach this card.
	/// </summary>
	public void SetCardIcon(CardIcon cardIcon, bool interact) {
		cIcon = cardIcon;
		FloatingCard fc = cardIcon.CheckMissingTooltip();
		CompletePointer ptr = cardIcon.pointer;
		SetTooltip(fc);
		if (!interact) return;
		ptr.SetOnClick(() => {
			BattleController.Get().ClickBattleCard(this);
		});
		ptr.SetOnMouseEnter(() => {
			hovered = true;
		});
		ptr.SetOnMouseExit(() => {
			hovered = false;
		});
	}
	
	public void RefreshElements() {
		if (cIcon != null) cIcon.RequestRefresh();
		if (fCard != null) fCard.RequestRefresh();
	}
	
	public void DestroyElements() {
		if (fCard != null) UnityEngine.Object.Destroy(fCard);
		if (cIcon != null) UnityEngine.Object.Destroy(cIcon);
	}
	
	public void SetCardChanges(GameObject goChanges) {
		if (goChanges == null) return;
		// The container is cleared first so repeated calls don't stack badges. Confusion gets an
		// up or down badge by its sign and none at zero.
		goChanges.transform.Empty();
		if (changes == null) return;
		if (changes.freeAction) AddChange(goChanges, "card:free_action");
		if (changes.halfCost) AddChange(goChanges, "card:half_cost");
		if (changes.confusionCost > 0) AddChange(goChanges, "confusion,up_red");
		if (changes.confusionCost < 0) AddChange(goChanges, "confusion,down_green");
	}
	
	private void AddChange(GameObject goBlock, string change) {
		GameObject goStat = UIX.Add("Prefabs/UI/Cards/StatMod", true, goBlock);
		GenericSlot stat = goStat.GetComponent<GenericSlot>();
		stat.SetChange(change);
	}
	
	private void EnableCast() {
		canCast = true;
		castError = "";
	}
	
	public void DisableCast(string code) {
		canCast = false;
		castError = code;
	}
	
	public string CheckCanCast(PlayerUnit pUnit) {
		missingResource = UnitResource.NONE;
		EnableCast();
		// Discard is judged even when there is no unit, and then it comes out false.
		CheckCanDiscard(pUnit);
		if (pUnit != null) {
			CheckCastableBySummons(pUnit);
			CheckCastableByResource(pUnit);
			CheckCastableByModifiers(pUnit);
			CheckCastableByDeckStatus(pUnit);
		}
		
		return castError;
	}
	
	public bool CheckCanDiscard(PlayerUnit pUnit) {
		canDiscard = false;
		if (pUnit?.battleData != null) {
			// Discard is allowed when the cost is at most the current CT; a cost of 2 with 2 CT is
			// allowed.
			canDiscard = discardCost <= pUnit.battleData.ct;
		}
		return canDiscard;
	}
	
	private void CheckCastableBySummons(PlayerUnit unit) {
		if (!canCast) return;
		if (card == null) return;
		if (card.effects == null) return;
		if (card.effects.Count == 0) return;
		bool limitReached = false;
		BattleController bCtrl = BattleController.Get();
		card.effects.ForEach(fx => {
			if (fx.isSummon) {
				// A limit of 0 means the effect has no summon limit.
				int limit = fx.data.summon_limit;
				if (limit == 0) return;
				int summoned = 0;
				// This unit's existing summons are counted across all of the effect's summon ids.
				// With a limit of 2, one summon under each of two ids reaches it.
				fx.summonIds.ForEach(summon_id => {
					List<PlayerUnit> existingSummons = bCtrl.GetSummonsById(summon_id, unit.core.id);
					summoned += existingSummons.Count;
				});
				if (summoned >= limit) limitReached = true;
			}
		});
		if (limitReached) DisableCast("cant_summon_more");
	}
	
	private void CheckCastableByResource(PlayerUnit unit) {
		if (!canCast) return;
		string costType = card.core.cost_type?.ToUpper();
		// CT is checked first, and a later resource shortage overwrites it, so the error names the
		// last short resource as the enum's name. With a null cost_type only CT is checked.
		if (ctCost > unit.battleData.ct) missingResource = UnitResource.CT;
		if (costType == "HP" && xxCost > unit.HP) missingResource = UnitResource.HP;
		if (costType == "AP" && xxCost > unit.AP) missingResource = UnitResource.AP;
		if (costType == "MP" && xxCost > unit.MP) missingResource = UnitResource.MP;
		if (missingResource != UnitResource.NONE) {
			DisableCast(missingResource.ToString());
		}
		else if (core.cooldown > 0) {
			DisableCast("CD");
		}
	}
	
	private void CheckCastableByModifiers(PlayerUnit unit) {
		if (!canCast) return;
		// If both rules match, the second code overwrites the first.
		if (card.core.main_type == "move" && unit.cardMechanics.Contains(CardMechanic.CANT_MOVE)) {
			DisableCast("mod_charged");
		}
		if (card.core.mods.Contains(CardMechanic.CANT_MOVE) && unit.cardMechanics.Contains(CardMechanic.MAINTYPE_MOVE)) {
			DisableCast("mod_moved");
		}
	}
	
	private void CheckCastableByDeckStatus(PlayerUnit unit) {
		if (!canCast) return;
		if (!card.isMeta) return;
		card.effects.ForEach(ce => {
			// Only meta cards reach here. An effect that recovers from the top of the graveyard
			// can't be cast while the graveyard is empty.
			if (ce.isCard && ce.affectsRecoverTop && unit.battleData.graveyard.Count == 0) {
				DisableCast("graveyard_empty");
			}
		});
	}
}

/// <summary>
/// Plain serialized definition: id becomes the battle card id, card_id picks the Card to load, and
/// a cooldown above 0 blocks casting.
/// </summary>
[System.Serializable]
public class DefBattleCard {
	public int id;
	public int card_id;
	public int amount;
	public int cooldown;
	public ItemSlot slot_name;
}
