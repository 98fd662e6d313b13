/*
 * Shows a full card panel for either a plain Card or a BattleCard, positioned by its FloatingPanel
 * base. Setters store card and location and request a refresh; OnRefreshRequested then rebuilds
 * every section from that state, with the cover message last. When a battle card is present its
 * data replaces base values: CT cost, extra cost, change markers, glow and the discard and cancel
 * buttons. Clicks and hovers on the panel go to the battle and turn-action controllers when they
 * exist.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FloatingCard : FloatingPanel {

	[SerializeField] Image imgFrame;
	[SerializeField] Image imgBorder;
	[SerializeField] Image imgShadow;
	[SerializeField] private GameObject goGlow;
	[SerializeField] private Image imgNameBar;
	[SerializeField] private TextMeshProUGUI txtName;
	[SerializeField] private Image imgArt;
	[SerializeField] private Image imgType;
	[SerializeField] private Image imgRank;
	[SerializeField] private TextMeshProUGUI txtRank;
	[SerializeField] private GameObject goMods;
	[SerializeField] private GameObject goChanges;
	[SerializeField] private CardValue typeValue;
	[SerializeField] private CardValue ctValue;
	[SerializeField] private CardValue costValue;
	[SerializeField] private CardValue rangeValue;
	[SerializeField] private SimpleTooltipHandler sttCost;
	[SerializeField] private SimpleTooltipHandler sttRange;
	[SerializeField] private GameObject goEffects;
	[SerializeField] private GameObject goSummonFrame;
	[SerializeField] private Image imgSummonFrame;
	[SerializeField] private GameObject goSummonStats;
	[SerializeField] private GameObject goOverlay;
	[SerializeField] private Image imgOverlay;
	[SerializeField] private TextMeshProUGUI txtTitleWarning;
	[SerializeField] private TextMeshProUGUI txtDescriptionWarning;
	[SerializeField] private Button btnCancel;
	[SerializeField] private TextMeshProUGUI txtCancel;
	[SerializeField] private Button btnDiscard;
	[SerializeField] private TextMeshProUGUI txtDiscard;
	[SerializeField] private Image imgDiscard;

	public CompletePointer pointer;
	public Card card;
	public BattleCard bCard;
	BattleCardLocation location;
	Dictionary<Stat, string> mainStats = new Dictionary<Stat, string>();
	Dictionary<Stat, GenericSlot> statSlots = new Dictionary<Stat, GenericSlot>();
	bool canDiscard;

	internal override void Start()
	{
		base.Start();

		if (btnCancel != null) {
			btnCancel.onClick.AddListener(OnClickCancel);
		}
		if (btnDiscard != null) {
			btnDiscard.onClick.AddListener(OnClickDiscard);
		}

		if(pointer != null) {
			pointer.SetOnClick(OnClickCard, false);
			pointer.SetOnMouseEnter(OnMouseEnterCard, false);
			pointer.SetOnMouseExit(OnMouseExitCard, false);
		}
	}

	/// <summary>
	/// Uses the battle card's adjusted CT cost when present, else the card's base cost, so one of
	/// the two must be set.
	/// </summary>
	public int ctCost
	{
		get {
			if (bCard != null)
				return bCard.ctCost;
			else
				return card.core.cost_ct;
		}
	}

	public bool isMeta => false;

	public void SetBattleCard(BattleCard battleCard, BattleCardLocation newLocation)
	{
		SetBattleCard(battleCard);
		SetLocation(newLocation);
	}

	public void SetLocation(BattleCardLocation newLocation)
	{
		location = newLocation;
	}

	/// <summary>
	/// value must not be null, since its location is read directly; setBack registers this panel as
	/// the battle card's tooltip, and the two-argument overload overrides the location afterward.
	/// </summary>
	public void SetBattleCard(BattleCard value, bool setBack = true)
	{
		bCard = value;
		card = bCard?.card;
		location = bCard.location;

		if (setBack) {
			bCard.SetTooltip(this);
		}

		RequestRefresh();
	}

	/// <summary>
	/// Clears any battle card so the refresh shows base values only.
	/// </summary>
	public virtual void SetCard(Card value)
	{
		bCard = null;
		card = value;
		RequestRefresh();
	}

	void UpdateModifiers()
	{
		// A card with an aggro multiplier above 1 gets the AGGRO mechanic even if it is not
		// listed. Each mechanic icon is a child of goMods named exactly after the enum value;
		// mechanics without such a child are skipped.
		if (card.core.aggro_multi > 1f) {
			TryAddMod(CardMechanic.AGGRO);
		}

		foreach (CardMechanic c in System.Enum.GetValues(typeof(CardMechanic))) {
			var t = goMods.transform.Find(c.ToString());
			if (t != null) {
				t.gameObject.SetActive(card.core.mods.Contains(c));
			}
		}
	}

	void UpdateChanges()
	{
		// Old markers are cleared first, so a plain card leaves this area empty.
		goChanges.transform.Empty();
		bCard?.SetCardChanges(goChanges);
	}

	void TryAddMod(CardMechanic mod)
	{
		if (card.core.mods.Contains(mod)) return;
		card.core.mods.Add(mod);
	}

	public void SetDiscartable(bool flag)
	{
		canDiscard = flag;
		if (btnDiscard != null) {
			btnDiscard.interactable = canDiscard;
		}
	}

	protected override void OnRefreshRequested(List<int> types)
	{
		if (card == null) return;

		UpdateArt();
		UpdateName();
		UpdateType();
		UpdateCTCost();
		UpdateXXCost();
		UpdateRange();
		UpdateElementRank();
		UpdateGlow();
		UpdateEffects();
		UpdateActions();
		UpdateSummon();
		UpdateModifiers();
		UpdateChanges();

		UpdateCoverMessage();
	}

	void UpdateArt()
	{
		imgArt.sprite = card.sprite;
	}

	void UpdateName()
	{
		txtName.text = card.GetNameWithId();
	}

	void UpdateType()
	{
		// The label defaults to act, with meta, move and item overriding it. The icon takes the
		// attack stat, else defense, else the generic stat, then type icons replace it and any
		// summon effect wins over all: a move card with a summon shows "summon".
		var mainType = card.core.main_type;

		var typeString = Translator.Translate("$card_type_act");
		if (mainType == "meta") typeString = Translator.Translate("$card_type_meta");
		if (mainType == "move") typeString = Translator.Translate("$card_type_move");
		if (mainType == "item") typeString = Translator.Translate("$card_type_item");

		typeValue.SetValue(typeString);

		var icon = card.core.stat_atk;
		if (string.IsNullOrEmpty(icon)) icon = card.core.stat_def;
		if (string.IsNullOrEmpty(icon)) icon = card.core.stat;

		if (mainType == "meta") icon = "card_alt";
		if (mainType == "move") icon = "move";
		if (mainType == "item") icon = "item";

		if (card.effects.Exists((x) => x.isSummon)) {
			icon = "summon";
		};

		typeValue.SetIcon(icon);
	}

	void UpdateCTCost()
	{
		// Offset is base minus current, so a base cost of 5 lowered to 3 gives +2 and the positive
		// colour.
		ctValue.SetOffset(bCard != null ? (card.core.cost_ct - bCard.ctCost) : 0);
		ctValue.SetValue(bCard != null ? bCard.ctCost : card.core.cost_ct);
	}

	void UpdateXXCost()
	{
		// A named cost type shows the battle card's extra cost or the card's rCost, with tooltip
		// code battle_<type>cost; else a nonzero cooldown is shown; else a zero under the ap_mp
		// icon, tooltip cleared.
		var cost_type = card.core.cost_type ?? "";

		if (cost_type != "") {
			costValue.SetIcon(cost_type);
			costValue.SetValue(bCard?.xxCost.ToString() ?? card.rCost);
			sttCost.SetCode("battle_"+cost_type+"cost", true);
		}
		else if (card.core.cooldown != 0) {
			costValue.SetIcon("cooldown");
			costValue.SetValue(card.core.cooldown);
			sttCost.SetCode("battle_cooldown", true);
		}
		else {
			costValue.SetIcon("ap_mp");
			costValue.SetValue(0);
			sttCost.Empty();
		}
	}

	void UpdateElementRank()
	{
		// The upper-case element name picks the frame and ribbon sprites; one frame sprite serves
		// the frame, summon frame, shadow and overlay.
		string el = card.core.element.ToString().ToUpper();

		var baseSprite = UIX.LoadSprite($"UI/Windows/Cards/Frame{el}3");
		var nameSprite = UIX.LoadSprite($"UI/Windows/Cards/Ribbon{el}");

		imgFrame.sprite = baseSprite;
		imgSummonFrame.sprite = baseSprite;
		imgShadow.sprite = baseSprite;
		imgOverlay.sprite = baseSprite;
		imgNameBar.sprite = nameSprite;

		int rank = System.Math.Max(1, card.rank);
		Color color = UIX.colorElementsFaded[card.core.element];

		imgRank.gameObject.SetActive(card.showElement);
		imgBorder.color = color;

		var iconName = card.isElemental ? card.core.element.ToString() : "rank";
		imgRank.sprite = UIX.LoadSprite($"UI/Icons/Elements/{iconName}");

		txtRank.text = rank > 0 ? ""+rank : "";
		txtRank.color = color;
	}

	void UpdateGlow()
	{
		var glow = bCard != null && bCard.selected;
		goGlow.SetActive(glow);
	}

	void UpdateActions()
	{
		bool showActions = false;
		bool discard = false;
		int cost = -1;

		if(bCard != null) {
			// Buttons appear only for a battle card in SELECTED; the -1 cost is never displayed
			// because without a battle card the method returns before the labels.
			showActions = location == BattleCardLocation.SELECTED;
			discard = bCard.canDiscard;
			cost = bCard.discardCost;
		}
		
		btnDiscard.gameObject.SetActive(showActions);
		btnCancel.gameObject.SetActive(showActions);

		if (showActions == false) return;

		imgDiscard.color = discard ? Color.white : UIX.colorDark;
		txtDiscard.text = Translator.Translate($"$discard ({cost} CT)");
		txtCancel.text = Translator.Translate("$cancel_action");
	}

	void UpdateRange()
	{
		if(card == null) return;

		rangeValue.SetIcon(card.GetRangeIcon());
		rangeValue.SetValue(card.GetRangeString());

		sttRange.SetMessage("", Translator.Translate(card.GetRangeTooltipString()));
	}

	void UpdateEffects()
	{
		if (goEffects == null || goEffects.transform == null) return;
		goEffects.transform.Empty();

		if (card == null) return;

		// Only visible effects get a panel, and each is told how many are visible.
		var visibleEffects = card.effects.FindAll(x => x.visible);
		int qtyVisible = visibleEffects.Count;

		visibleEffects.ForEach(effect => {
			UIX.Add("Prefabs/UI/Cards/CardEffectBasic2", true, goEffects).GetComponent<CardEffectBasic>()
				.SetEffect(effect, qtyVisible);
		});
	}

	void UpdateCoverMessage()
	{
		// The overlay is hidden by default and shown only for an uncastable battle card outside
		// LIST and SELECTED. CheckCanCast runs against the card's unit first, and castError forms
		// the keys $cardwarning_<error> and its _description.
		goOverlay.SetActive(false);
		if (bCard == null)				return;
		if (bCard.canCast)				return;
		if (location == BattleCardLocation.LIST)		return;
		if (location == BattleCardLocation.SELECTED)	return;

		bCard.CheckCanCast(bCard.pUnit);
		//try show cover with reason of not being able to cast
		goOverlay.SetActive(true);
		if(txtTitleWarning != null) {
			var title = "$cardwarning_" + bCard.castError;
			var description = title + "_description";
			txtTitleWarning.text = title.Translate();
			txtDescriptionWarning.text = description.Translate();
		}
	}

	void UpdateSummon()
	{
		// The stat grid shows only for a fixed, non-random summon, and not for battle cards in
		// LIST. Both dictionaries are cleared first because Add throws on duplicate keys; slots
		// are rebuilt in mainStats' enumeration order.
		goSummonFrame.SetActive(false);

		var fx = card.effects.Find(x => x.isSummon);
		if (fx == null) return;
		if (fx.isSummonRandom) return;

		if (bCard != null && bCard.location == BattleCardLocation.LIST)	return;

		if (fx.summon == null) {
			Debug.Log("cant show summon. summon summon is not set???");
			return;
		}

		Debug.Log("SHOW SUMMON NOW!");

		goSummonStats.Empty();
		mainStats.Clear();
		statSlots.Clear();

		mainStats.Add(Stat.MAX_HP, "hp");
		mainStats.Add(Stat.MAX_AP, "ap");
		mainStats.Add(Stat.MAX_MP, "mp");

		mainStats.Add(Stat.STR,  "str");
		mainStats.Add(Stat.DEX,  "dex");
		mainStats.Add(Stat.INT,  "int");
		mainStats.Add(Stat.SPR,  "spr");

		mainStats.Add(Stat.MOVE, "move");
		mainStats.Add(Stat.SPD,  "spd");

		foreach (var item in mainStats) {
			var stat = item.Key;
			var spriteName = item.Value;
			GenericSlot slot = UIX.Add("Prefabs/UI/Battle/StatSlot", true, goSummonStats).GetComponent<GenericSlot>();
			slot.SetStatIcon(spriteName);
			statSlots.Add(stat, slot);
		}

		goSummonFrame.SetActive(true);

		foreach (var item in statSlots) {
			var stat = item.Key;
			var slot = item.Value;
			// Missing stats default to 0 and are shown as whole numbers.
			float value = fx.summon.liveStats.Get(stat, 0);
			slot.SetValue(value.ToInt());
		}
	}

	private void OnClickDiscard()
	{
		var bc = BattleController.Get();
		if (bc != null) {
			bc.ClickDiscard();
		}
	}

	void OnClickCancel()
	{
		var bc = BattleController.Get();
		if (bc != null) {
			bc.ClickCancelCard();
		}
	}

	/// <summary>
	/// While the pointer is over the panel, the cost and range hints are blocked and are unblocked
	/// on exit; both steps need TurnActionsController.
	/// </summary>
	void OnMouseEnterCard()
	{
		var ta = TurnActionsController.Get();
		if (ta == null) return;

		ta.OnMouseEnterCard(this);
		sttCost.canActivate = false;
		sttRange.canActivate = false;
	}

	void OnMouseExitCard()
	{
		var ta = TurnActionsController.Get();
		if (ta == null) return;

		ta.OnMouseExitCard(this);
		sttCost.canActivate = true;
		sttRange.canActivate = true;
	}

	void OnClickCard()
	{
		var bc = BattleController.Get();
		if (bc != null) {
			// Passes bCard, which is null when a plain card is shown.
			bc.ClickBattleCard(bCard);
		}
	}

}
