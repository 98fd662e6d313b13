/*
 * Shows one card effect as a text panel and can fold later effects into it. SetEffect must run
 * first: it stores the effect, fills or removes the chance label, writes the description or
 * formula, and dims the frame when the effect is inactive. TryAppend reads that stored effect to
 * decide whether a second effect joins this panel as an extra line; on false the caller has to
 * place it elsewhere.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardEffectFull : MonoBehaviour {

	[SerializeField] private GameObject goChance;
	[SerializeField] private GameObject goFrame;
	[SerializeField] private GameObject goFakeBG;
	[SerializeField] private TextMeshProUGUI txtDescription;
	[SerializeField] private TextMeshProUGUI txtChance;
	[SerializeField] private Image imgFrame;

	public CardEffect fx;

	public void SetEffect(CardEffect fx, bool showFormula = false)
	{
		this.fx = fx;

		if(fx.chanceText != "") {
			txtChance.text = fx.chanceText+"\nchance";
			txtChance.color = fx.chanceColor;

			if(fx.chanceColor != Color.white) {
				TutorialController.Trigger(TutxTrigger.CARD_CHANCE_CHANGED);
			}
		} else {
			goChance.SafeDestroy();
		}

		txtDescription.text = showFormula ? fx.formula : fx.description;
		fx.SetBackground(imgFrame);

		if (fx.active) {
			goFrame.SetAlpha(1f);
			goFakeBG.SetAlpha(0f);
		} else {
			goFrame.SetAlpha(0.4f);
			goFakeBG.SetAlpha(1f);
		}
	}

	public bool TryAppend(CardEffect fx2, bool showFormula = false)
	{
		var description = showFormula ? fx2.formula : fx2.description;

		// When the stored effect stops the flow, every follow-up effect is accepted and prefixed
		// with its condition: a movement-like stored effect overrides a burn condition, and "on
		// hit" is the fallback.
		if (fx.data.stop_flow) {
			var chance = fx2.hitChance != 100f ? $" (<#A9A9A9>{fx2.chanceText}</color>)" : "";
			var when = "";
			if (fx2.data.effect_cond == "target_burn") {
				when = "$fx_cond_target@$fx_burn";
			}
			if (fx.isMovish) {
				when = "$fx_on_move";
			}
			if (when == "") {
				when = "$fx_on_hit";
			}
			txtDescription.text += "\n" + Translator.Translate(when) + chance + ": " + description;
			return true;
		}

		if (this.fx.CanAppearWith(fx2)) {
			txtDescription.text += "\n" + description;
			return true;
		}

		return false;
	}

}
