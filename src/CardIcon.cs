/*
 * Shows a small card icon and drives its hover tooltips. Setters store the card, text and lock,
 * glow and dark flags and call RequestRefresh; OnRefreshRequested then applies that stored state
 * to images and labels in one pass. The tooltips are statics shared by all icons: created on first
 * hover under the top window and re-pointed at whichever icon the mouse enters. SetSource records
 * the current owner, so OnDisable destroys a shared tooltip only when this icon is the one showing
 * it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardIcon : StereoBehaviour {

	[SerializeField] private GameObject goChanges;
	[SerializeField] private GameObject goLock;
	[SerializeField] private GameObject goRanks;
	[SerializeField] private GameObject goGlow;
	[SerializeField] private GameObject goKey;
	[SerializeField] internal Image imgArt;
	[SerializeField] Image imgElement;
	[SerializeField] Image imgFrame;
	[SerializeField] Image imgKey;
	[SerializeField] TextMeshProUGUI txtRank;
	[SerializeField] TextMeshProUGUI txtBelow;
	[Header("Tooltip")]
	[SerializeField] FloatingAttachX attachX;
	[SerializeField] FloatingAttachY attachY;
	[SerializeField] FloatingGrowX growX;
	[SerializeField] FloatingGrowY growY;
	[SerializeField] float offsetX;
	[SerializeField] float offsetY;
	[SerializeField] public PoolableEntry poolEntry;
	public CompletePointer pointer;

	/// <summary>
	/// Shared across all CardIcon instances; built lazily by CheckMissingTooltip and nulled in
	/// OnDisable when its source icon is disabled.
	/// </summary>
	static FloatingCard basicTooltip;
	static CardDescriptionController formulaTooltip;
	public BattleCard bCard;
	public Card card;
	SkillType skill_type;

	string textBelow;
	Sprite spriteArt;
	Sprite spriteElement;
	Action onOverflowX, onOverflowY;

	bool isLocked;
	bool isDarkened;
	bool isFullDark;
	bool showDiscard;
	bool isGlowing;
	Action<FloatingCard> beforeTooltip;

	internal override void OnDisable()
	{
		if (basicTooltip != null && basicTooltip.IsSource(gameObject)) {
			basicTooltip.Destroy();
			basicTooltip = null;
		}
		if (formulaTooltip != null && formulaTooltip.IsSource(gameObject)) {
			formulaTooltip.Destroy();
			formulaTooltip = null;
		}
	}

	public void SetBattleCard(BattleCard battleCard)
	{
		bCard = battleCard;
		SetCard(bCard.card, SkillType.BATTLE_HAND);
	}

	public void SetCard(Card card, SkillType skill_type)
	{
		// Setting the same card id and rank again does nothing, so sprites, hover hooks and
		// refresh are not redone; a different rank of the same card still goes through.
		if (IsCard(card)) return;

		this.card = card;
		this.skill_type = skill_type;

		spriteArt = card.sprite;

		if (card.showElement) {
			spriteElement = UIX.LoadSprite("UI/Icons/Elements/" + card.core.element);
		}

		SetupBasicTooltip();
		RequestRefresh();
	}

	public bool IsSkillType(SkillType skill_type) => this.skill_type == skill_type;

	public bool IsCard(Card card)
	{
		// A null on either side counts as different, which lets SetCard proceed on a freshly reset
		// icon.
		if (this.card == null || card == null) return false;
		return this.card.core.id == card.core.id && this.card.rank == card.rank;
	}

	/// <summary>
	/// -1 means no card, for example after ResetData.
	/// </summary>
	public int card_id => card == null ? -1 : card.core.id;

	public void SetText(string value)
	{
		textBelow = value;
		RequestRefresh();
	}

	public void SetUnitAmount(PlayerUnit pUnit)
	{
		SetText(card.GetAmountForUnit(pUnit));
	}

	public void ToggleLock(bool value)
	{
		isLocked = value;
		RequestRefresh();
	}

	public void ToggleGlow(bool value)
	{
		isGlowing = value;
		RequestRefresh();
	}

	public void ToogleDark(bool value, bool fullDark = false)
	{
		isDarkened = value;
		isFullDark = fullDark;
		RequestRefresh();
	}

	/// <summary>
	/// Returns the icon to an empty placeholder: art cleared to dark grey, change markers removed
	/// and hover handlers unset. When the refresh runs it returns early because card is null, so
	/// this placeholder look stays.
	/// </summary>
	public void ResetData()
	{
		card = null;
		bCard = null;
		textBelow = "";
		isDarkened = false;
		isFullDark = false;
		isLocked = false;
		beforeTooltip = null;

		if(goChanges != null) {
			goChanges.transform.Empty();
		}

		imgArt.sprite = null;
		imgArt.color = UIX.GetColor("#383838");

		RemoveTooltips();
		RequestRefresh();
	}

	public void SetTooltipAttach(FloatingAttachX x, FloatingAttachY y)
	{
		attachX = x;
		attachY = y;
	}

	public void SetTooltipGrow(FloatingGrowX x, FloatingGrowY y)
	{
		growX = x;
		growY = y;
	}

	public void SetTooltipOffset(float x, float y)
	{
		offsetX = x;
		offsetY = y;
	}

	public void SetOnOverflowX(Action action)
	{
		onOverflowX = action;
	}
	public void SetOnOverflowY(Action action)
	{
		onOverflowY = action;
	}

	public void SetTooltipDiscard(bool flag)
	{
		showDiscard = flag;
	}

	public void SetBeforeTooltip(Action<FloatingCard> action)
	{
		beforeTooltip = action;
	}

	public FloatingCard CheckMissingTooltip()
	{
		// Uses Unity's overloaded bool test, so a tooltip object that was destroyed without the
		// field being nulled is also rebuilt.
		if (!basicTooltip) {
			var topWindow = UIX.GetTopWindow();
			var prefab = "Prefabs/UI/Cards/FloatingCard";
			basicTooltip = UIX.Add(prefab, true, topWindow).GetComponent<FloatingCard>();
			basicTooltip.Hide();
		}

		return basicTooltip;
	}

	public void SetupBasicTooltip()
	{
		pointer.SetOnMouseEnter(() => {
			ShowTooltip();
		});

		pointer.SetOnMouseExit(() => {
			if (!basicTooltip) return;
			basicTooltip.Hide();

			if(goKey != null) {
				goKey.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Order matters: card first, then the battle card, which replaces that data when both are set,
	/// then placement settings, then beforeTooltip so the caller can adjust the filled panel before
	/// Show.
	/// </summary>
	public void ShowTooltip()
	{
		CheckMissingTooltip();

		if(card != null) {
			basicTooltip.SetCard(card);
		}
		if(bCard != null) {
			basicTooltip.SetBattleCard(bCard, true);
		}

		basicTooltip.SetSource(gameObject);
		basicTooltip.SetAttach(attachX, attachY);
		basicTooltip.SetGrow(growX, growY);
		basicTooltip.SetOffset(offsetX, offsetY);
		basicTooltip.SetOverflow(onOverflowX, onOverflowY);
		basicTooltip.AttachPosition(gameObject);

		if(beforeTooltip != null) {
			beforeTooltip.Invoke(basicTooltip);
		}

		basicTooltip.Show(false);

		//show shortcut
		if(bCard != null && bCard.shortcut != 0) {
			goKey.SetActive(true);
		}
	}

	public void RemoveTooltips()
	{
		pointer.UnsetMouseEnter();
		pointer.UnsetMouseExit();
	}

	/// <summary>
	/// Swaps the hover handlers for the formula tooltip, built on first hover from the
	/// CardDescriptions prefab and moved 5 units up from where it was placed.
	/// </summary>
	public void SetupFormulaTooltip()
	{
		pointer.SetOnMouseEnter(() => {

			if (!formulaTooltip) {
				var topWindow = UIX.GetTopWindow();
				var prefab = "Prefabs/UI/Cards/CardDescriptions";
				var go = UIX.Add(prefab, true, topWindow);
				formulaTooltip = go.AddComponent<CardDescriptionController>();
				formulaTooltip.Hide();
				go.transform.position += new Vector3(0f, 5f, 0f);
			}

			if (formulaTooltip) {
				formulaTooltip.SetSource(gameObject);
				formulaTooltip.SetCardFormula(card);
				formulaTooltip.Show();
			}

		}, single: true);

		pointer.SetOnMouseExit(() => {
			if (formulaTooltip) {
				formulaTooltip.Hide();
			}
		}, single: true);
	}

	protected override void OnRefreshRequested(List<int> types)
	{
		if (card == null) return;

		imgArt.sprite = spriteArt;
		imgArt.color = Color.white;

		if (imgElement != null) {
			imgElement.gameObject.SetActive(card.showElement);
			imgElement.sprite = spriteElement;
		}

		if (txtBelow != null) {
			txtBelow.gameObject.SetActive(textBelow != "");
			txtBelow.text = textBelow;
		}

		//rank
		if (goRanks != null) {
			goRanks.SetActive(card.showElement);
		}
		if (txtRank != null) {
			if (card.showElement && card.rank > 0) {
				Color color = UIX.colorElementsFaded[card.core.element];
				txtRank.text = ""+card.rank;
				txtRank.color = color;
			} else {
				txtRank.text = "";
			}
		}

		//shortcut
		if(goKey != null) {
			goKey.SetActive(false);
		}

		//cannot cast
		bool darken = isDarkened, fullDark = isFullDark;
		if (bCard != null) {
			bCard.SetCardChanges(goChanges);

			if (!bCard.canCast) {
				darken = true;
				fullDark = true;
			}

			if(bCard.shortcut != 0) {
				imgKey.sprite = UIX.LoadSprite($"UI/Icons/Keyboard/key_{bCard.shortcut}");
			}
		}

		if (goLock != null) {
			goLock.SetActive(isLocked);
		}
		if (goGlow != null) {
			goGlow.SetActive(isGlowing);
		}

		// Resetting to white first keeps an earlier darkening from lingering; full darkening also
		// tints the element icon, partial darkening only art and frame.
		SetColor(Color.white, true);

		if (darken) {
			SetColor(UIX.colorDark, fullDark);
		}
	}

	void SetColor(Color color, bool full)
	{
		var imgs = new List<Image> { imgArt, imgFrame };

		if (full && imgElement != null) {
			imgs.Add(imgElement);
		}

		imgs.ForEach((img) => img.color = color);
	}

	/// <summary>
	/// Ordering delegates to Card.CompareTo, so both icons need a card.
	/// </summary>
	public int CompareTo(CardIcon other)
	{
		return card.CompareTo(other.card);
	}
}
