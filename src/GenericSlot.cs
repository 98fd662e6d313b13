/*
 * Drives one UI slot that shows an icon with an optional modifier badge, a value text and a
 * duration text, for stat icons, stat changes and status effects. SetStatIcon records the
 * lowercased key in stat, and SetValue reads it to decide on a percent sign, so SetStatIcon must
 * come first for that to apply. Pointer events go to the assignable onClick, onMouseEnter and
 * onMouseExit actions, each skipped when unset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class GenericSlot : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
	[SerializeField] public Image imgIcon;
	[SerializeField] public Image imgMod;
	[SerializeField] private GameObject goValue;
	[SerializeField] public TextMeshProUGUI txtValue;
	[SerializeField] public TextMeshProUGUI txtDuration;
	[SerializeField] public PoolableEntry poolEntry;
	[SerializeField] public CanvasGroup cGroup;

	/// <summary>
	/// Empty until SetStatIcon runs, so before then SetValue never appends a percent sign.
	/// </summary>
	private string stat = "";

	public Action onClick;
	public Action onMouseEnter;
	public Action onMouseExit;

	#region Mono
	void Awake() {
	}

	private void OnEnable() {
	}

	void Start() {
	}

	private void OnDisable() {
	}

	void OnDestroy() {
	}
	#endregion

	public void SetChange(string change) {
		UIX.SetIconMod(change, imgIcon, imgMod);
	}

	public void SetStatusEffect(StatusEffect se) {
		// fx supplies the icon, the tick kind and the buff type, so without it nothing is drawn.
		if (se.fx == null) {
			Debug.LogError("SetStatusEffect failed. se.fx is null");
			return;
		}

		se.fx.SetIconTo(imgIcon, imgMod);

		SetValue(se.dsvalue);
		SetDuration(se.duration, se.fx.duration_tick);

		// Only "buff" colors the value as positive; any other effect_type is colored negative.
		if (se.fx.effect_type == "buff") SetPositive();
		else SetNegative();
	}

	public void SetStatIcon(Stat stat) {
		SetStatIcon(Stats.FromStat(stat));
	}

	public void SetStatIcon(string icon) {
		stat = icon.ToLower(); // ie. max_hp, atr_str, Hp

		// Prefixes are removed anywhere in the key, e.g. "max_hp" becomes "hp" and "atr_str"
		// becomes "str"; stat itself keeps group_ for SetValue.
		icon = stat.Replace("atr_", "").Replace("max_", "").Replace("group_","");
		if (icon == "weapon") icon = "dmgdone";

		var sth = gameObject.GetComponent<SimpleTooltipHandler>();
		if (sth != null) sth.SetCode(icon, true);

		// The last part can choose a badge: "hp_regen" gives first "hp" and last "regen", so the
		// hp icon with the plus badge; a key with no underscore has first and last equal to the
		// whole key.
		string[] parts = icon.Split('_');
		string first = parts[0];
		string last = parts[parts.Length - 1];
		if (icon == "hitback") {
			SetIcon("Stats/hp");
			SetMod("hitback");
		} else if (last == "regen") {
			SetIcon("Stats/" + first);
			SetMod("plus");
		} else if (last == "steal") {
			SetIcon("Stats/" + first);
			SetMod("steal");
		} else SetIcon("Stats/" + icon);
	}

	public void SetMod(string mod) {
		imgMod.gameObject.SetActive(true);
		imgMod.sprite = UIX.LoadSprite("UI/Icons/Stats/Modifiers/_" + mod);
	}

	public void SetIcon(string icon) {
		gameObject.name = icon;
		SetIconSprite(UIX.LoadSprite("UI/Icons/" + icon));
	}

	public void SetIconSprite(Sprite sprite) {
		if (imgIcon != null) imgIcon.sprite = sprite;
	}

	public void SetPositive() {
		if (txtValue != null) txtValue.color = UIX.colorPositiveBright;
	}

	public void SetNegative() {
		if (txtValue != null) txtValue.color = UIX.colorNegativeBright;
	}

	public void SetDisabled() {
		txtValue.color = UIX.colorMenuFaded;
		onClick = null;
	}

	public void SetValue(int value) {
		SetValue(value.ToString());
	}

	private void ShowValue(bool flag) {
		if (goValue == null) return;

		goValue.SetActive(flag);
	}

	private void SetSizeDuration(int size) {
		if (txtDuration == null) return;

		txtDuration.fontSize = size;
	}

	public void SetValue(string value) {
		// Only the exact string "0" hides the value, and the duration text then grows from size 14
		// to 22.
		if (value == "0") {
			ShowValue(false);
			SetSizeDuration(22);
		} else {
			ShowValue(true);
			SetSizeDuration(14);
		}

		string str = Translator.Translate(value);

		if (stat.Contains("group_")) str += "%";

		txtValue.text = str;
	}

	public void SetColor(Color color) {
		txtValue.color = color;
	}

	public void SetDuration(int value, string duration_tick) {
		if (txtDuration != null) {
			// Example: value 1 with a tick starting "turn_" builds "1 $fx_turn"; value 3 with any
			// other tick builds "3 $fx_charges".
			string s = (value == 1 ? "" : "s");
			string fltype = (duration_tick.StartsWith("turn_") ? "fx_turn": "fx_charge");
			txtDuration.text = Translator.Translate($"{value} ${fltype}{s}");
		}
	}

	public void SetAlpha(float value) {
		if (cGroup != null) cGroup.alpha = value;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (onClick != null) onClick();
	}

	public void OnPointerEnter(PointerEventData eventData) {
		if (onMouseEnter != null) onMouseEnter();
	}

	public void OnPointerExit(PointerEventData eventData) {
		if (onMouseExit != null) onMouseExit();
	}
}
