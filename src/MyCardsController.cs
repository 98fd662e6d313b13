/*
 * Shows the player's cards as icons and the player's elemental currencies as resource boxes, and
 * lets a right-click menu evolve or disenchant a card. Each open rebuilds both lists, and
 * cardIcons and resourceBoxes map each card and currency to its widget so single entries can be
 * refreshed later. Evolving changes local player state first and redraws, then sends the action to
 * the server; a failed reply goes to FallbackData and the cards are rebuilt. Disenchanting only
 * checks locally, waits for the server, and applies the result to player state after it succeeds.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class MyCardsController : ImprovedMonoBehavior, IClosableWindow {

	/// <summary>
	/// Only shown to the player: it is appended to the evolve text keys after "@", so 5f appears as
	/// "5"; the number of cards an evolve needs comes from GetAmountToRankUp.
	/// </summary>
	public static float rankUpCost = 5f;

	[SerializeField]
	private Button btnBack;

	[SerializeField]
	private GameObject goCards;

	[SerializeField]
	private GameObject goListResources;

	/// <summary>
	/// Keyed by PlayerCard so RefreshCard can find the icon of one card; filled only by SetCard and
	/// cleared together with the children in SetCards, since Dictionary.Add throws on a key already
	/// present.
	/// </summary>
	private Dictionary<PlayerCard, CardIcon> cardIcons = new Dictionary<PlayerCard, CardIcon>();
	private Dictionary<GameCurrency, ResourceBox> resourceBoxes = new Dictionary<GameCurrency, ResourceBox>();

	private void Start() {
		btnBack.onClick.AddListener(() => {
			CloseWindow();
		});
	}

	/// <summary>
	/// Brings the window to the front, registers it on the window stack and rebuilds cards and
	/// resources from current player data on every open.
	/// </summary>
	public void OpenWindow() {
		transform.MoveToFront();
		gameObject.ForceShowNormal();

		UIX.EnableCommands();
		UIX.AddWindowStack(this, true);

		SetCards();
		SetResources();

		TutorialController.Trigger(TutxTrigger.OPEN_MYCARDS);
	}

	/// <summary>
	/// Returns whatever RemoveWindowStack reports; hiding and disabling commands happen in any
	/// case.
	/// </summary>
	public bool CloseWindow() {
		gameObject.TryHide();
		UIX.DisableCommands();
		return UIX.RemoveWindowStack(this, true);
	}

	/// <summary>
	/// Does nothing when the window is missing or already inactive, so callers need no check of
	/// their own.
	/// </summary>
	public static void RequestClose() {
		MyCardsController myCards = CanvasController.MyCards();
		if (myCards != null && myCards.gameObject.activeSelf) {
			myCards.CloseWindow();
		}
	}

	/// <summary>
	/// Works on a copy of the player's card list, so sorting leaves the order in MyPlayer alone.
	/// </summary>
	public void SetCards() {
		goCards.transform.Empty();
		cardIcons.Clear();

		List<PlayerCard> playerCards = new List<PlayerCard>(MyPlayer.Get().cards);
		// Orders by card_id, then by rank within one card_id, both ascending: id 3/rank 2, id
		// 1/rank 4, id 3/rank 1 come out as 1/4, 3/1, 3/2.
		playerCards.Sort((a, b) => {
			return a.core.card_id == b.core.card_id ? a.core.rank.CompareTo(b.core.rank) : a.core.card_id.CompareTo(b.core.card_id);
		});

		playerCards.ForEach(pCard => {
			SetCard(pCard);
		});
	}

	/// <summary>
	/// Builds one icon under goCards and registers it in cardIcons; its right-click menu offers
	/// evolve and disenchant for this card, both enabled.
	/// </summary>
	private CardIcon SetCard(PlayerCard pCard) {
		// Clears any unit binding before the icon is drawn; OnClickEvolveCard builds its
		// unit-bound previews on new Card objects instead of this one.
		pCard.card.UnsetUnit();

		GameObject obj = UIX.Add("Prefabs/UI/Cards/CardIcon", true, goCards);
		CardIcon cardIcon = obj.GetComponent<CardIcon>();
		cardIcon.pointer.onClickSound = UISoundCode.NONE;
		cardIcon.SetCard(pCard.card, SkillType.GRIMORY);
		cardIcon.SetText(pCard.card.GetAmountForGrimory());
		cardIcon.SetTooltipAttach(FloatingAttachX.CENTER, FloatingAttachY.BOTTOM);
		cardIcon.SetTooltipGrow(FloatingGrowX.BOTH, FloatingGrowY.BOTTOM);
		cardIcon.SetTooltipOffset(0, -10);
		cardIcon.SetupFormulaTooltip();
		// The menu is reset and refilled on each right click, and the lambdas capture pCard so
		// every icon acts on its own card.
		cardIcon.pointer.SetOnRightClick(() => {
			RightClickMenuController menu = RightClickMenuController.Get();
			menu.ResetItems();

			menu.AddItem(
					"$rc_card_evolve",
					"pictoicon_shine",
					() => OnClickEvolveCard(pCard),
					true,
					"dark"
			);

			menu.AddItem(
					"$rc_card_disenchant",
					"pictoicon_rubie",
					() => OnClickDisenchantCard(pCard),
					true,
					"dark"
			);

			menu.ShowAtGameObject(cardIcon.gameObject);
		}, false);

		cardIcons.Add(pCard, cardIcon);

		return cardIcon;
	}

	/// <summary>
	/// With createIfNotFound false a missing icon is only logged as an error. A card whose qty
	/// reached 0 loses its icon and its dictionary entry; otherwise only the amount text is
	/// updated.
	/// </summary>
	private void RefreshCard(PlayerCard pCard, bool createIfNotFound = false) {
		Debug.Log($"RefreshCard({pCard.key}, {createIfNotFound})");
		bool found = cardIcons.TryGetValue(pCard, out CardIcon cardIcon);
		Debug.Log($"found={found}");

		if (!found) {
			if (createIfNotFound) {
				Debug.Log("creating new cardicon");
				cardIcon = SetCard(pCard);
			} else {
				Debug.LogError("cardIcon not found for " + pCard.name);
				return;
			}
		}

		if (pCard.core.qty == 0) {
			Debug.Log("destroying cardicon, qty=0");
			Destroy(cardIcon.gameObject);
			cardIcons.Remove(pCard);
		} else {
			cardIcon.SetText(pCard.card.GetAmountForGrimory());
		}
	}

	/// <summary>
	/// One box per CoreElement except NONE, showing the player's quantity of that element; the
	/// currency from ToCurrency is the dictionary key.
	/// </summary>
	private void SetResources() {
		Debug.Log("SetResources()");
		goListResources.transform.Empty();
		resourceBoxes.Clear();

		System.Array elements = System.Enum.GetValues(typeof(CoreElement));
		MyPlayer player = MyPlayer.Get();

		foreach (CoreElement element in elements) {
			if (element == CoreElement.NONE) {
				continue;
			}
			GameCurrency gCurr = element.ToCurrency();
			ResourceBox box = UIX.Add("Prefabs/UI/Items/ResourceBox", true, goListResources).GetComponent<ResourceBox>();
			box.SetType(gCurr);
			box.SetValue(player.GetCurrencyQty(element));
			resourceBoxes.Add(gCurr, box);
		}
	}

	/// <summary>
	/// A requiredCards of 0 means the card can't rank up yet, so only an alert is shown. Otherwise
	/// the confirm modal is created first and filled in afterwards; its callback reads modal.value,
	/// the slider amount, only when the player confirms.
	/// </summary>
	private void OnClickEvolveCard(PlayerCard pCard) {
		int requiredCards = pCard.GetAmountToRankUp();
		if (requiredCards == 0) {
			ModalController.Get().Alert("$evolve_card_title", "$evolve_card_needmore@" + rankUpCost);
			return;
		}
		Modal modal = ModalController.Get().Confirm("$evolve_card_title", "$evolve_card_description@" + rankUpCost, "$confirm", "$cancel", (confirmed, modal) => {
			if (confirmed) {
				EvolveCard(pCard, modal.value);
			}
		});

		int cardId = pCard.core.card_id;
		MyPlayer player = MyPlayer.Get();
		List<CardUnitVersion> versions = new List<CardUnitVersion>();

		// One preview per player unit that could equip this card, each on a fresh Card at the
		// current rank.
		player.units.ForEach(pUnit => {
			if (!pCard.card.CouldBeEquippedBy(pUnit)) {
				return;
			}

			Card card = new Card().LoadFrom(cardId, pCard.core.rank);
			card.SetUnit(pUnit);
			versions.Add(new CardUnitVersion() {
				card = card,
				pUnit = pUnit,
				power = card.GetPower()
			});
		});

		// Descending by power, so versions[0] is the strongest unit-bound preview: powers 40, 75,
		// 60 sort to 75, 60, 40.
		versions.Sort((a, b) => {
			return b.power.CompareTo(a.power);
		});

		// When no unit can equip the card the modal gets no card or upgrade preview; otherwise the
		// best unit is shown with the card at its current rank and at rank + 1.
		if (versions.Count > 0) {
			CardUnitVersion bestVersion = versions[0];
			bestVersion.card.UpdateFxTexts();
			Debug.Log("enabling card");
			modal.EnableCard(bestVersion.card);

			Card upgradePreview = new Card().LoadFrom(cardId, pCard.core.rank + 1);
			upgradePreview.SetUnit(bestVersion.pUnit);
			upgradePreview.UpdateFxTexts();
			Debug.Log("enabling upgrade");
			modal.EnableCardUpgrade(upgradePreview, bestVersion.pUnit);
		}

		// With no copies free to spend the slider max falls back to requiredCards so it still has
		// a range; EvolveCard then asks for a second confirmation when the chosen amount exceeds
		// what is available.
		int maxPossibleCards = pCard.GetAmountAvailableToRankUp();
		if (maxPossibleCards == 0) {
			maxPossibleCards = requiredCards;
		}

		modal.EnableNumericSlider(0, 1, requiredCards, maxPossibleCards, "$evolve_card_amount");
	}

	/// <summary>
	/// Pairs a unit with a card preview bound to it and that preview's power, for ranking in
	/// OnClickEvolveCard.
	/// </summary>
	private class CardUnitVersion {
		public Card card;
		public PlayerUnit pUnit;
		public int power;
	}

	/// <summary>
	/// async void started from the modal callback, so nothing awaits it. An amount above the
	/// available count needs a second confirmation, and declining ends it with nothing changed.
	/// </summary>
	private async void EvolveCard(PlayerCard pCard, int amount) {
		Debug.Log("player confirmed evolve card");
		Debug.Log("card=" + pCard.name);
		Debug.Log("amount=" + amount);

		if (amount > pCard.GetAmountAvailableToRankUp()) {
			if (!(await ModalController.Get().WaitConfirm("$evolve_card_title", "$cardaction_card_someequipped", null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION))) {
				return;
			}
		}

		// update state locally beforehand
		WsFallbackData fdLocal = MyPlayer.Get().EvolveCard(pCard, amount);
		WsHelper.AfterSend(
				fdLocal,
				null,
				null,
				"$evolve_card_failed (local)"
		);
		if (!fdLocal.status) {
			// something is not available, stop here
			return;
		}

		// The spent card's icon is refreshed (removed if its qty hit 0), the card receiving the
		// rank-up gets an icon created if it had none, then the whole list is rebuilt in sorted
		// order.
		RefreshCard(pCard);
		RefreshCard(fdLocal.pCard, true);
		SetCards();

		// send action to server
		WsHelper.BeforeSend("$evolving_card");
		// The server gets the spent card's id, the amount and the id of the target card from the
		// local step; ProcessEvolveResult handles both outcomes of the reply.
		WsFallbackData fdRemote = await PlayerService.EvolveCard(pCard.core.id, amount, fdLocal.pCard.core.id);
		await WsHelper.AfterSend(
				fdRemote,
				() => ProcessEvolveResult(fdRemote),
				"$evolve_card_failed (remote)"
		);
	}

	/// <summary>
	/// On success the entries listed in result.resolvedIds are resolved in tempPlayerCards; on
	/// failure the result goes to FallbackData and the cards are rebuilt from player data.
	/// </summary>
	private void ProcessEvolveResult(WsFallbackData result) {
		CanvasController.Overlay().HideOverlay();
		if (result.status) {
			// since playerCard was used for evolution we ll remove it from current client's memory
			Client.DB.tempPlayerCards.ResolveEntries(result.resolvedIds);
			AudioController.Get().PlayUISound(UISoundCode.CARD_DISENCHANT);
			ModalController.Get().Alert("$evolve_card_title", "$evolve_card_result", "$done");
		} else {
			MyPlayer.Get().FallbackData(result);
			SetCards();
		}
	}

	/// <summary>
	/// Shows a confirm modal with the card, the element resource it yields and an amount slider;
	/// the chosen modal.value reaches DisenchantCard only on confirm.
	/// </summary>
	private void OnClickDisenchantCard(PlayerCard pCard) {
		int qty = pCard.core.qty;
		// The cast applies before the multiply: rank 1 gives 1 * 10 = 10, rank 3 gives 25 * 10 =
		// 250, and rank 0 gives (int)0.2 * 10 = 0.
		int minReceive = (int) System.Math.Pow(5, pCard.core.rank - 1) * 10;

		Modal modal = ModalController.Get().Confirm("$disenchant_card_title", "$disenchant_card_description", "$confirm", "$cancel", (confirmed, modal) => {
			if (confirmed) {
				DisenchantCard(pCard, modal.value);
			}
		});
		modal.EnableResource(pCard.card.core.element, "$you_will_receive");
		modal.EnableCard(pCard.card);

		int maxPossibleCards = pCard.GetAmountAvailable();
		// As with evolve, when nothing is free to spend the slider max falls back to the full qty.
		if (maxPossibleCards == 0) {
			maxPossibleCards = qty;
		}
		modal.EnableNumericSlider(minReceive, 1, qty, maxPossibleCards, "$disenchant_card_amount");
	}

	/// <summary>
	/// Nothing changes locally before the server replies: the local step only checks availability,
	/// and player state is updated in ProcessDisenchantResult.
	/// </summary>
	private async void DisenchantCard(PlayerCard pCard, int amount) {
		if (amount > pCard.GetAmountAvailable()) {
			if (!(await ModalController.Get().WaitConfirm("$disenchant_card_title", "$cardaction_card_someequipped", null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION))) {
				return;
			}
		}

		// check everything client-side first
		WsFallbackData fdLocal = MyPlayer.Get().CheckCardForGrimoireAction(pCard, amount);
		WsHelper.AfterSend(
				fdLocal, 
				null,
				null,
				"$disenchant_card_failed (local)"
		);
		if (!fdLocal.status) {
			// something is not available, stop here
			return;
		}

		// send action to server
		WsHelper.BeforeSend("$disenchanting_card");
		WsFallbackData fdRemote = await PlayerService.DisenchantCard(pCard.core.id, amount);
		await WsHelper.AfterSend(
				fdRemote, 
				() => ProcessDisenchantResult(pCard, amount, fdRemote),
				"$disenchant_card_failed (remote)"
		);
	}

	/// <summary>
	/// On success the result is applied to player state, the card icon is refreshed (removed at qty
	/// 0) and all resource boxes are rebuilt; the reward shown is the element's currency icon with
	/// result.ivalue. On failure both lists are rebuilt after FallbackData.
	/// </summary>
	private void ProcessDisenchantResult(PlayerCard pCard, int amount, WsFallbackData result) {
		CanvasController.Overlay().HideOverlay();
		if (result.status) {
			MyPlayer.Get().ApplyDisenchantResult(pCard, amount, result);

			RefreshCard(pCard);
			SetResources();

			List<ModalNewItem> newItems = new List<ModalNewItem>() {
				new ModalNewItem() {
					icon = UIX.GetCurrencyIconPath(result.element.ToCurrency()),
					qty = result.ivalue
				}
			};

			AudioController.Get().PlayUISound(UISoundCode.CARD_DISENCHANT);
			ModalController.Get().ShowNewItems("$disenchant_card_title", "$disenchant_card_result", newItems);
		} else {
			MyPlayer.Get().FallbackData(result);
			SetCards();
			SetResources();
		}
	}
}
