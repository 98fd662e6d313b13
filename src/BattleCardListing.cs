/*
 * Shows a window of cards that either lists a unit's cards for viewing or lets the player pick
 * cards from a pool for a card being played. SetMetaCard stores the submit callback, fills the
 * window with one FloatingCard per pool card and opens it. Clicks toggle selection, and
 * confirming, cancelling or reaching the selection limit passes the selection to the callback
 * once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleCardListing : MonoBehaviour, IClosableWindow {
	GameObject IClosableWindow.gameObject {
		get {
			return gameObject;
		}
	}

	List<BattleCard> selectedCards = new List<BattleCard>();

	[SerializeField]
	GameObject goContent;
	[SerializeField]
	TextMeshProUGUI txtTitle;
	[SerializeField]
	TextMeshProUGUI txtDescription;
	[SerializeField]
	TextMeshProUGUI txtAction;
	[SerializeField]
	ClickPointer pointerClose;
	[SerializeField]
	Button btnAction;

	/// <summary>
	/// CallSubmit takes and clears this before closing the window, so CloseWindow does not also
	/// report an empty selection.
	/// </summary>
	Action<List<BattleCard>> onSubmitSelection;

	void Awake() {
		pointerClose.SetOnClick(() => CallSubmit(false));
		btnAction.onClick.AddListener(() => {
			CallSubmit(true);
		});
	}

	public void OpenWindow() {
		transform.MoveToFront();
		gameObject.ForceShowNormal();
		UIX.AddWindowStack(this);
		UIX.EnableCommands();
	}

	/// <summary>
	/// When the callback is still set, as on a close not started by CallSubmit, reports an empty
	/// selection to it.
	/// </summary>
	public bool CloseWindow() {
		gameObject.TryHide();
		UIX.DisableCommands();
		if (onSubmitSelection != null) {
			selectedCards.Clear();
			onSubmitSelection(selectedCards);
		}

		return UIX.RemoveWindowStack(this);
	}

	/// <summary>
	/// Cancelling clears the selection, so the callback receives an empty list.
	/// </summary>
	private void CallSubmit(bool confirmed) {
		Action<List<BattleCard>> cb = onSubmitSelection;
		onSubmitSelection = null;

		CloseWindow();
		if (!confirmed) {
			selectedCards.Clear();
		}
		if (cb == null) {
			return;
		}

		cb(selectedCards);
	}

	List<BattleCard> poolCards = new List<BattleCard>();

	int selectMin;
	int selectMax;
	
	public void SetMetaCard(BattleCard selectedBCard, List<BattleCard> cards, Action<List<BattleCard>> onSubmit) {
		selectedCards.Clear();
		goContent.transform.Empty();

		onSubmitSelection = onSubmit;

		poolCards = cards;
		Card card = selectedBCard.card;
		DefCard dCard = card.core;
		CardEffect cEffect = card.effects[0];

		selectMin = card.core.range_min;
		selectMax = card.core.range_max;
		// The suffix is empty only when exactly one card may be picked.
		string pluralSuffix = selectMax == 1 ? "" : "s";
		txtTitle.text = Translator.Translate($"$fx_meta_select@$fx_the_card{pluralSuffix}@$fx_card_target{pluralSuffix}");
		txtDescription.text = $"{dCard.name}: {cEffect.description}";
		txtAction.text = Translator.Translate("$confirm");

		// The card being played is skipped by core id, so it cannot be offered as its own target.
		this.poolCards.ForEach(bCard => {
			if (selectedBCard.core.id == bCard.core.id) {
				return;
			}
			GameObject cardPrefabObject = UIX.Add("Prefabs/UI/Cards/FloatingCard", true, goContent);
			FloatingCard fldCard = cardPrefabObject.GetComponent<FloatingCard>();
			fldCard.SetBattleCard(bCard, BattleCardLocation.LIST);
			fldCard.pointer.SetOnClick(() => ToggleSelection(bCard));
		});

		OpenWindow();
	}

	/// <summary>
	/// Reaching range_max, or as many cards as the pool holds, submits at once; e.g. with range_max
	/// 2 the second pick confirms without the button.
	/// </summary>
	private void ToggleSelection(BattleCard bCard) {
		if (selectedCards.Contains(bCard)) {
			selectedCards.Remove(bCard);
			bCard.ToggleSelection(false);
		} else {
			this.selectedCards.Add(bCard);
			int n = this.selectedCards.Count;
			if (n == selectMax || n == poolCards.Count) {
				this.CallSubmit(true);
				return;
			}

			bCard.ToggleSelection(true);
		}

	}

	public void SetContent(PlayerUnit pUnit, BattleCardListingType type, List<PackBattleCard> cards) {
		goContent.transform.Empty();

		string stype = type.ToString().ToLower();
		txtTitle.text = Translator.Translate($"$battle_{stype}_title");
		txtDescription.text = Translator.Translate($"$battle_{stype}_description");

		List<int> orderedIds = pUnit.GetOrderedIds();
		// Sorts the passed list in place by position in the unit's ordered ids; ids absent from it
		// get -1 and sort first.
		cards.Sort((PackBattleCard a, PackBattleCard b) => {
			return orderedIds.IndexOf(a.card.core.id) - orderedIds.IndexOf(b.card.core.id);
		});

		cards.ForEach(raw => {

			GameObject cardPrefabObject = UIX.Add("Prefabs/UI/Cards/FloatingCard", true, goContent);
			FloatingCard fldCard = cardPrefabObject.GetComponent<FloatingCard>();

			BattleCard bcard = new BattleCard(raw, BattleCardLocation.LIST, pUnit);
			bcard.card.UpdateFxTexts();
			fldCard.SetBattleCard(bcard, true);
		});
	}
}
