/*
 * Shows one rolled reward, a card and/or an item, with its action buttons, vote counts and, once
 * decided, the winner or a skipped result. SetData fills it from RollData, hands itself to every
 * RollEntryAction and requests SETUP or RESULT refreshes that OnRefreshRequested applies. A click
 * sends the action through BattleService and locks the buttons only after the response reports
 * success.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RollEntry : StereoBehaviour {
	[SerializeField] private ItemIcon itemIcon;
	[SerializeField] private CardIcon cardIcon;
	[SerializeField] private TextMeshProUGUI txtName;
	[SerializeField] private GameObject goItem;
	[SerializeField] private GameObject goCard;
	[SerializeField] private GameObject goActions;

	[SerializeField] private GameObject goResult;
	[SerializeField] private Image imgWinnerAction;
	[SerializeField] private TextMeshProUGUI txtWinnerRoll;
	[SerializeField] private TextMeshProUGUI txtWinnerName;

	[SerializeField] private List<RollEntryAction> actions = new List<RollEntryAction>();

	/// <summary>
	/// Carries the roll id used by SendRollAction and counts, which maps each action to the ids of
	/// players who chose it.
	/// </summary>
	public RollData data;

	Item item;
	Card card;
	int qty;
	string entryName;

	/// <summary>
	/// Set by SetWinner and SetSkipped; nothing in this class resets it.
	/// </summary>
	public bool done = false;
	Sprite winnerIcon;
	string winnerRoll;
	string winnerName;
	Color winnerColor;

	public override string GetLogKey() {
		return "RollEntry";
	}

	void Awake() {
	}

	public void SetData(RollData raw) {
		data = raw;
		if (data.card != null) SetCard(data.card);
		if (data.item != null) SetItem(data.item, data.amount);

		// Runs after card and item are set, so each action shows counts already present in data.
		actions.ForEach(act => act.SetEntry(this));

		// A winner in the incoming data switches the entry straight to the result view.
		if (data.winner != null) SetWinner(data.winner.action, data.winner.charname, data.winner.roll);
	}

	private void SetCard(RollDataCard cardData) {
		card = new Card().LoadFrom(cardData.id, cardData.rank);
		entryName = card?.name;
		RequestRefresh(RefreshTodo.SETUP);
	}

	private void SetItem(RollDataItem itemData, int amount) {
		DefItem def = Client.DB.item.Find(x => x.id == itemData.id);
		item = new Item(def);
		entryName = item.core.name;
		qty = amount;
		RequestRefresh(RefreshTodo.SETUP);
	}

	void SetMyAction(RollActionType action) {
		// Locks every action so later clicks are ignored; only the chosen one is marked picked, so
		// the others get their shadow.
		actions.ForEach(act => {
			act.Lock();
			act.SetPicked(act.action == action);
		});
	}

	public void CountPlayer(RollActionType action, int player_id) {
		// The counts table and the key are created on demand.
		if (data.counts == null) data.counts = new Dictionary<RollActionType, List<int>>();
		if (!data.counts.ContainsKey(action)) data.counts[action] = new List<int>();
		// A repeated player id is added once, so the shown number counts distinct players, e.g.
		// ids 4, 7, 4 give 2.
		if (!data.counts[action].Contains(player_id)) data.counts[action].Add(player_id);

		RollEntryAction entryAction = actions.Find(x => x.action == action);
		if (entryAction == null) return;

		entryAction.SetCount(data.counts[action].Count);
	}

	/// <summary>
	/// Checks if given player has already voted
	/// </summary>
	/// <param name="player_id"></param>
	/// <returns></returns>
	public bool PlayerRolled(int player_id) {
		// Expects counts to exist, as CountPlayer or the incoming RollData provides; an id found
		// under any action counts as rolled.
		foreach(var pair in data.counts) {
			if (pair.Value.Contains(player_id)) return true;
		}

		return false;
	}

	public void SetWinner(RollActionType action, string charname, int roll) {
		// NEED and GREED get their own icons; any other action keeps the previous winnerIcon.
		if (action == RollActionType.NEED) winnerIcon = UIX.LoadSprite("UI/Icons/Basic/pictoicon_dice");
		if (action == RollActionType.GREED) winnerIcon = UIX.LoadSprite("UI/Icons/Basic/pictoicon_moneybag");
		winnerRoll = roll.ToString();
		winnerName = charname;
		winnerColor = Color.white;
		done = true;
		RequestRefresh(RefreshTodo.RESULT);
	}

	public void SetSkipped() {
		winnerIcon = UIX.LoadSprite("UI/Icons/Basic/pictoicon_block");
		winnerRoll = "--";
		winnerName = TT("$roll_skipped");
		// Half-transparent white marks a skipped entry, against the opaque white used for a real
		// winner.
		winnerColor = new Color(1f, 1f, 1f, 0.5f);
		done = true;
		RequestRefresh(RefreshTodo.RESULT);
	}

	protected override void OnRefreshRequested(List<int> types) {
		// When SETUP and RESULT are in the same list, SETUP runs first and RESULT then hides the
		// actions, so the result view stays.
		if (types.Contains(RefreshTodo.SETUP)) {
			goResult.SetActive(false);
			
			txtName.text = entryName;
			if (item != null) {
				itemIcon.SetItem(item);
				itemIcon.SetQty(qty);
				goItem.SetActive(true);
			} else goItem.SetActive(false);

			if (card != null) {
				cardIcon.SetCard(card, SkillType.UNDEFINED);
				goCard.SetActive(true);
			} else goCard.SetActive(false);

			goActions.SetActive(true);
		}

		if (types.Contains(RefreshTodo.RESULT)) {
			goActions.SetActive(false);
			imgWinnerAction.sprite = winnerIcon;
			txtWinnerName.text = winnerName;
			txtWinnerRoll.text = winnerRoll;
			txtWinnerName.color = winnerColor;

			goResult.SetActive(true);
		}
	}

	public async void OnClickAction(RollActionType action) {
		Log("CLICKED ACTION " + action.ToString());
		
		var response = await BattleService.SendRollAction(data.id, action);
		
		// A failed status locks nothing, so the player can click again.
		if (response.status) {
			SetMyAction(action);
		}	
	}
}
