/*
 * Runs the turn panel for the local player's unit: HP, AP and MP sliders, a CT text, a fanned hand
 * of cards and two consumable slots. SetUnit moves the change subscription to the new unit so its
 * changes refresh the panel; SetCards then builds a BattleCard and FloatingCard for each hand
 * entry, lays them out in an arc and spaces the consumable slots by hand size. Hover handlers
 * reorder siblings and lift the card using rest positions cached by UpdateHandPositions, and
 * consumable clicks go to BattleController. A unit must be set before cards arrive, since SetHand,
 * SetConsumables and CheckCards return early without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TurnActionsController : StereoBehaviour {
	[SerializeField] private SliderControlller sliderHP;
	[SerializeField] private SliderControlller sliderAP;
	[SerializeField] private SliderControlller sliderMP;
	[SerializeField] private TextMeshProUGUI txtCT;
	[SerializeField] private GameObject goHand;
	[SerializeField] private Transform tConsumable1;
	[SerializeField] private CardIconBattle cIconConsumable1;
	[SerializeField] private Transform tConsumable2;
	[SerializeField] private CardIconBattle cIconConsumable2;

	public List<BattleCard> handCards = new List<BattleCard>();
	/// <summary>
	/// Reset to true only by SetHand with firstSet; nothing here sets it false.
	/// </summary>
	public bool freeDiscard = true;

	private PlayerUnit unit;

	/// <summary>
	/// Rest position and rotation per hand index, rebuilt by UpdateHandPositions and read by
	/// ApplyPositioning.
	/// </summary>
	Dictionary<int, HandPositioning> handPositions = new Dictionary<int, HandPositioning>();

	/// <summary>
	/// Set in Start and cleared in OnDestroy, so Get returns null before Start or after
	/// destruction.
	/// </summary>
	static TurnActionsController _this;
	public static TurnActionsController Get() {
		return _this;
	}

	private bool hoverLocked = false;

	public BattleCard bCardHovered;

	void Start() {
		_this = this;
	}

	internal override void OnDestroy() {
		_this = null;
	}

	public void SetUnit(PlayerUnit unit) {
		Debug.Log("TurnActionsController.SetUnit() " + (unit != null ? unit.core.name : "null"));
		// Unsubscribing from the previous unit first keeps its changes from refreshing the panel
		// after a swap.
		this.unit?.OnChangeNot(OnUnitChanged);
		this.unit = unit;
		unit?.OnChange(OnUnitChanged);
		RequestRefresh();
		// Show runs even when unit is null.
		Show();
	}

	private void OnUnitChanged() {
		RequestRefresh();
	}

	public void SetUnit(PlayerUnit unit, bool myturn) {
		// Off turn the unit is cleared, so refreshes stop and the panel hides.
		SetUnit(myturn ? unit : null);
		ToggleCards(myturn);
		if (!myturn) {
			Hide();
		}
	}

	public void SetStartTurn(PlayerUnit unit, WsStartTurnData data, bool myturn) {

		if (myturn) {
			SetUnit(unit);
			SetCards(data);
		} else {
			SetUnit(null);
			ToggleCards(false);
			Hide();
		}
	}

	public void SetCards(WsCardListData data, bool firstSet = true) {
		SetHand(data.hand, firstSet);
		SetConsumables(data.consumables);
	}

	public void ToggleCards(bool flag) {
		goHand.SetActive(flag);
	}

	public void Empty() {
		goHand.Empty();
		handCards.Clear();
	}

	#region Handlers
	public BattleCard CreateBattleCard(PackBattleCard raw, PlayerUnit pUnit, BattleCardLocation location) {
		// Also replaces the controller's unit with pUnit.
		unit = pUnit;

		BattleCard bCard = new BattleCard(raw, location, unit);
		bCard.card.UpdateFxTexts();
		bCard.CheckCanCast(unit);

		return bCard;
	}

	public FloatingCard CreateFloatingCard(BattleCard bCard) {
		if (bCard == null) return null;

		GameObject goCard = UIX.Add("Prefabs/UI/Cards/FloatingCard", true, goHand);
		FloatingCard fCard = goCard.GetComponent<FloatingCard>();
		fCard.SetBattleCard(bCard);

		return fCard;
	}

	public void SetHand(List<PackBattleCard> list, bool firstSet) {
		if (unit == null) {
			return;
		}

		Empty();

		// The first nine cards get shortcuts 1 to 9, the tenth gets 0, later cards get none.
		int shortcut = 1;
		foreach (PackBattleCard pbCard in list) {
			BattleCard bCard = CreateBattleCard(pbCard, unit, BattleCardLocation.HAND);
			handCards.Add(bCard);
			if (shortcut <= 10) {
				bCard.SetShortcut(shortcut < 10 ? shortcut : 0);
			}
			shortcut++;

			CreateFloatingCard(bCard);
		}

		// An update with firstSet false keeps freeDiscard as it was.
		if (firstSet) {
			freeDiscard = true;
		}

		UpdatePositions();

		CheckCards();
	}

	public BattleCard GetCardByShortcut(int shortcut) {
		return handCards.Find(c => c.shortcut == shortcut);
	}

	void SetConsumables(List<PackBattleCard> list) {
		Debug.Log($"SetConsumables() {list?.Count} for unit {(unit != null ? unit.core.name : "null")}");
		// Both slots are reset before the null checks, so a missing unit or list leaves them
		// empty.
		cIconConsumable1.ResetData();
		cIconConsumable2.ResetData();

		if (unit == null || list == null) {
			return;
		}

		list.ForEach(pbCard => {
			Debug.Log($" - consumable {pbCard.core.slot_name} x{pbCard.core.amount} (cooldown: {pbCard.core.cooldown})");
			// This return skips only the current card; a slot with no card stays reset.
			if (pbCard.core.amount <= 0) {

				return;
			}

			if (pbCard.core.slot_name == ItemSlot.CONSUMABLE1)
				SetConsumable(pbCard, cIconConsumable1);

			if (pbCard.core.slot_name == ItemSlot.CONSUMABLE2)
				SetConsumable(pbCard, cIconConsumable2);
			});
	}

	private void SetConsumable(PackBattleCard raw, CardIcon cIcon) {
		if (raw == null || unit == null) {
			return;
		}

		BattleCard bCard = CreateBattleCard(raw, unit, BattleCardLocation.CONSUMABLES);
		cIcon.SetBattleCard(bCard);

		// Clears the previous click handler before adding one for this card.
		cIcon.pointer.UnsetClick();
		cIcon.pointer.SetOnClick(() => {
			Debug.Log("Click consumable " + (bCard != null ? bCard.card.core.name : "null"));
			BattleController.Get().ClickBattleCard(bCard);
		});
	}

	public void UpdatePositions() {
		UpdateHandPositions();
		UpdateConsumablePositions();
	}

	public void UpdateHandPositions() {
		handPositions.Clear();
		int cardsCount = handCards.Count;
		if (cardsCount == 0) return;

		// Odd counts put one card at the center. Example with 3 cards: half becomes 1, distances
		// are 1, 0, 1 and distX is 155, giving x of -155, 0, 155, rotations 5, 0, -5 and y of -14,
		// 0, -14.
		bool isPairs = cardsCount % 2 == 0;
		float half = cardsCount / 2f;
		if (!isPairs) half -= .5f;
		
		for (int i=0; i<cardsCount; i++) {
			FloatingCard fCard = handCards[i].fCard;
			fCard.SetAlpha(1f);

			int side = (i < half ? -1 : 1);
			int dist = Mathf.CeilToInt(i - half);
			// Example with 4 cards: half is 2, distances come out 1, 0, 0, 1, and baseX 60 with
			// distX 140 puts the inner pair at -60 and 60 and the outer pair at -200 and 200.
			if (isPairs) {
				dist += 1;
				if (side > 0) dist -= 1;
			}

			int distAbs = Math.Abs(dist);

			float baseX = isPairs ? 100f - (cardsCount*10) : 0;
			float distX = 200f - (cardsCount*15);
			// Spacing shrinks further for larger hands: 6 less at 5 cards, 18 at 6, 24 at 7 or
			// more.
			if (cardsCount >= 5) distX -= 6;
			if (cardsCount >= 6) distX -= 12;
			if (cardsCount >= 7) distX -= 6;

			float offsetRot = isPairs ? 3f : 0f;
			float distRot = 5f * distAbs;
			if (distAbs >= 2) distRot -= 1;

			float offsetY = isPairs ? 8f : 0f;
			float incrementY = 10f + (distAbs*4f);
			if (isPairs) incrementY += 10f;

			if (cardsCount >= 6 && distAbs >= 2) incrementY -= 3;
			if (cardsCount >= 8 && distAbs >= 1) incrementY -= 3;
			if (cardsCount >= 8 && distAbs >= 2) incrementY -= 3;
			
			float xTo = (baseX + (distX * distAbs)) * side;
			// This is the downward Y offset; outer cards sit lower to form an arc.
			float yTo = (offsetY + (incrementY * distAbs)) * -1;

			float baseRot = offsetRot + distRot;
			// Negated so cards on the left tilt one way and on the right the other, forming the
			// fan.
			float rot = baseRot * side * -1;

			fCard.transform.localRotation = Quaternion.Euler(0f, 0f, rot);
			fCard.transform.localPosition = new Vector3(xTo, yTo, 0);
			// Read back after placing, so it records the anchored position the hover code returns
			// to.
			handPositions[i] = new HandPositioning(fCard.transform.GetAnchored(), fCard.transform.localRotation);
		}
	}

	private void ApplyPositioning(FloatingCard fCard, int index, bool hovered) {
		// The index must be in handPositions, which UpdateHandPositions fills for each hand card.
		HandPositioning pos = handPositions[index];

		UIX.StopMoving(fCard.transform);
		fCard.transform.localRotation = pos.rotation;

		if (hovered) {
			// The lifted target widens x by 15 percent and sets y to 80 rather than adding to the
			// rest y.
			Vector3 offset = new Vector3(pos.position.x * 1.15f, 80f, 0f);
			UIX.MoveFromTo(fCard.transform, pos.position, offset, 0.3f, EasingFunctions.Cubic.Out);
		} else {
			// Animates from wherever the card is now back to its rest position.
			UIX.MoveFromTo(fCard.transform, fCard.transform.GetAnchored(), pos.position, 0.1f, EasingFunctions.Cubic.Out);
		}
	}

	private void UpdateConsumablePositions() {
		float distBase = 480f;

		int currCards = handCards.Count;
		// Five cards give loss 0 and distance 480; 3 cards give loss 2, newDist 50, distance 380;
		// 0 cards give newDist 85, distance 55; 7 cards give loss -2, distance 560.
		int loss = 5 - currCards;
		float newDist = 40f;
		if (currCards <= 3) newDist += 10;
		if (currCards <= 2) newDist += 10;
		if (currCards <= 1) newDist += 10;
		if (currCards <= 0) newDist += 15;
		float distance = distBase - (loss * newDist);

		// Mirrored: the first slot goes left, the second right.
		SetConsumablePosition(tConsumable1, -distance);
		SetConsumablePosition(tConsumable2, distance);
	}

	private void SetConsumablePosition(Transform t, float newx) {
		Vector3 pos = t.GetAnchored();
		t.SetAnchored(new Vector3(newx, pos.y, pos.z));
	}

	public void CheckCards() {
		if (unit == null) {
			return;
		}

		foreach (BattleCard bCard in handCards) {
			// Recomputes canCast against the current unit for every card; AnyCastable reads that
			// flag.
			bCard.CheckCanCast(unit);
			bCard.RefreshElements();
		}
	}

	public bool AnyCastable() {
		return handCards.Exists(bCard => bCard.canCast);
	}

	public void RemoveFromHand(BattleCard bCard) {
		// Cached positions are left as they were; UpdatePositions re-fans the remaining cards.
		handCards.Remove(bCard);
		bCard.DestroyElements();
		CheckCards();
	}

	public void LockHover(bool flag) {
		Debug.Log($"LockHover({flag})");
		hoverLocked = flag;

		// While locking, OnMouseExitCard returns at once; on unlock, a card still recorded as
		// hovered is moved back to rest.
		if (bCardHovered != null) OnMouseExitCard(bCardHovered.fCard);
	}

	public bool IsHoverLocked() {
		return hoverLocked;
	}

	public void OnMouseEnterCard(FloatingCard fCard) {
		if (hoverLocked) return;

		BattleCard hoveredCard = handCards.Find(bc => bc.fCard == fCard);
		if (hoveredCard == null) return;

		int indexHovered = handCards.IndexOf(hoveredCard);
		if (indexHovered < 0) return;

		bCardHovered = hoveredCard;

		List<BattleCardOrderOffset> orderOffsets = new List<BattleCardOrderOffset>();
		for (int i=0; i<handCards.Count; i++) {
			int offset = Math.Abs(i - indexHovered);
			orderOffsets.Add(new BattleCardOrderOffset(handCards[i], offset));
		}
		// Sorted farthest first, so sibling indexes grow toward the hovered card, which at offset
		// 0 becomes the last sibling and draws on top.
		orderOffsets = orderOffsets.OrderBy(x => x.offset).Reverse().ToList();

		for (int i=0; i<orderOffsets.Count; i++) {
			orderOffsets[i].bCard.fCard.transform.SetSiblingIndex(i);
		}

		ApplyPositioning(fCard, indexHovered, true);
	}

	public void OnMouseExitCard(FloatingCard fCard) {
		if (hoverLocked) return;

		BattleCard hoveredCard = handCards.Find(bc => bc.fCard == fCard);
		if (hoveredCard == null) return;

		int index = handCards.IndexOf(hoveredCard);
		if (index < 0) return;

		bCardHovered = null;

		ApplyPositioning(fCard, index, false);
	}

	public void Hide() {
		gameObject.TryHide();
	}

	private void Show() {
		gameObject.TryForceShow();
	}

	public void Destroy() {
		Destroy(gameObject);
	}

	public void Toggle(bool flag) {
		if (flag && unit != null) Show();
		else Hide();
	}
	#endregion

	protected override void OnRefreshRequested(List<int> types) {
		if (unit == null) {
			return;
		}

		// Sliders and the CT text need battleData.
		if (unit?.battleData == null) return;
		unit.SetSliders(sliderHP, sliderAP, sliderMP);
		txtCT.text = unit.battleData.ct.ToString();
	}

	/// <summary>
	/// Same path as clicking the first consumable icon; nothing happens when that slot is empty.
	/// </summary>
	public void ClickLeftItem() {
		if (unit == null) return;
		if (cIconConsumable1.bCard == null) return;

		BattleController.Get().ClickBattleCard(cIconConsumable1.bCard);
	}
	public void ClickRightItem() {
		if (unit == null) return;
		if (cIconConsumable2.bCard == null) return;

		BattleController.Get().ClickBattleCard(cIconConsumable2.bCard);
	}
}

/// <summary>
/// Pairs a hand card with its distance from the hovered card, used to sort sibling order.
/// </summary>
public class BattleCardOrderOffset {
	public BattleCard bCard;
	public int offset;
	public BattleCardOrderOffset(BattleCard bCard, int offset) {
		this.bCard = bCard;
		this.offset = offset;
	}
}
/// <summary>
/// Cached rest position and rotation for one hand index.
/// </summary>
public class HandPositioning {
	public Vector3 position;
	public Quaternion rotation;

	public HandPositioning(Vector3 position, Quaternion rotation) {
		this.position = position;
		this.rotation = rotation;
	}
}
