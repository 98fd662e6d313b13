/*
 * Renders a card's effects as rows built from a prefab under this object, plus badges for aggro
 * and card mechanics. SetCard or SetCardFormula calls UpdateValues, which clears the children and
 * rebuilds every row. Consecutive effects may merge into the previous row through TryAppend.
 * Badges attach to the first effect row, so none appear when no row was created.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardDescriptionController : MonoBehaviour {

	/// <summary>
	/// Only compared in IsSource, which lets callers tell which object opened this panel.
	/// </summary>
	GameObject source;
	Card card;
	CardEffectFull lastEffect;

	public void SetSource(GameObject go) => source = go;
	public bool IsSource(GameObject go) => source == go;

	public void Show() => gameObject.TryForceShow();
	public void Hide() => gameObject.TryHide();

	public void Destroy() {
		try {
			Destroy(this.gameObject);
		} catch(Exception) {
		}
	}

	/// <summary>
	/// Set only by SetCardFormula and never cleared here, so later SetCard calls on the same
	/// instance keep showing formulas.
	/// </summary>
	bool showFormula;

	public void SetCard(Card card) {
		this.card = card;
		this.lastEffect = null;
		UpdateValues();
	}

	public void SetCardFormula(Card card) {
		this.showFormula = true;
		SetCard(card);
	}

    public void UpdateValues() {
		this.transform.Empty();

		this.cEffects.Clear();
		this.modsAdded.Clear();
		this.lastEffect = null;
		this.card?.effects?.ForEach(fx => AddCardEffect(fx));

		// Only multipliers above 1 get a badge. AddModifier shows the value × 100, so 1.5 appears
		// as "150%".
		if (card?.core?.aggro_multi > 1)
			AddModifier(CardMechanic.AGGRO, card.core.aggro_multi);

		card?.core?.mods?.ForEach(mod => AddModifier(mod, 0));
	}

	List<CardEffectFull> cEffects = new();
	List<CardMechanic> modsAdded = new();

	/// <summary>
	/// A mechanic already shown is skipped. Mechanics other than AGGRO and CANT_MOVE leave the text
	/// empty and are dropped without being recorded.
	/// </summary>
	void AddModifier(CardMechanic mod, float value) {
		if (modsAdded.Contains(mod))
			return;

		string text = "";
		string icon = "";
		string tagIcon = "";

		if (mod == CardMechanic.AGGRO) {
			float aggroPercent = value*100;
			text = $"$fx_mod_aggro@({aggroPercent}%)";
			icon = "aggro";
			tagIcon = "_up";
		}
		if (mod == CardMechanic.CANT_MOVE) {
			text = "$fx_mod_cantmove";
			icon = "move";
			tagIcon = "_remove_red";
		}

		if (text == "" || cEffects.Count == 0)
			return;

		modsAdded.Add(mod);

		GameObject go = UIX.Add("Prefabs/UI/Battle/CardModifier", true, cEffects[0].gameObject);
		go.transform.SetAnchored(new Vector3(5, 110, 0));
		go.transform.Find("Txt").GetComponent<TextMeshProUGUI>().text = Translator.Translate(text);
		go.transform.Find("Icon/Icon").GetComponent<Image>().sprite = UIX.LoadSprite($"UI/Icons/Stats/{icon}");
		go.transform.Find("Icon/Modifier").GetComponent<Image>().sprite = UIX.LoadSprite($"UI/Icons/Stats/Modifiers/{tagIcon}");
	}

	void AddCardEffect(CardEffect fx) {
		// Effects with an empty description or an inactive flag get no row and do not break the
		// merge chain with lastEffect.
		if (fx.description == "") return;

		if (!fx.data.active)
			return;

		if (lastEffect != null) {
			if (lastEffect.TryAppend(fx, showFormula))
				return;
		}

		CardEffectFull effectRow = gameObject.AddPrefab("Prefabs/UI/Battle/CardEffectFull").GetComponent<CardEffectFull>();
		effectRow.SetEffect(fx, showFormula);
		cEffects.Add(effectRow);
		lastEffect = effectRow;
	}
}
