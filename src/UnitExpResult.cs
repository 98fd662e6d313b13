/*
 * Shows one unit's battle experience result and animates its bar across level thresholds. SetData
 * fills the texts, shows the starting bar against the first threshold and waits 1.5 s. Then, for
 * each entry of needed, it spends part of the added experience. Filling a threshold raises the
 * level, and the next segment starts from 0 with the label updated. If the level rose, the bar
 * slides up and attribute gains are listed.
 */
using System.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnitExpResult : MonoBehaviour {
	[SerializeField] private Image imgSprite;
	[SerializeField] private TextMeshProUGUI txtName;
	[SerializeField] private TextMeshProUGUI txtExp;
	[SerializeField] private TextMeshProUGUI txtLevel;
	[SerializeField] private RectTransform rectGains;
	[SerializeField] private SliderControlller sliderExp;

	private void Awake() {
	}

	private void OnEnable() {
	}

	private void Start() {
	}

	private void OnDisable() {
	}

	private void OnDestroy() {
	}

	public async void SetData(PlayerUnit unit, ExpData data) {
		Spritesheet sheet = Spritesheet.GetBasic("Sprites/" + unit.image);
		imgSprite.sprite = sheet.GetSpriteFrame(0, 0).sprite;
		int exp = data.experience;
		int level = data.level;
		int available = data.added;
		txtName.text = unit.name;
		txtExp.text = "+ " + data.granted.ToString() + " XP";
		txtLevel.text = "Lvl " + level.ToString();
		// A unit that gained nothing is shown darkened.
		if (data.granted == 0) {
			imgSprite.color = UIX.GetColor("#292929");
		}
		sliderExp.SetValue(exp, data.needed[0], false, false);
		sliderExp.ShowPartial();
		sliderExp.easing = EasingFunctions.Cubic.Out;
		await Task.Delay(1500);
		bool leveledUp = false;
		foreach (int need in data.needed) {
			if (leveledUp) {
				exp = 0;
				txtLevel.text = "Lvl " + level.ToString();
				leveledUp = false;
			}
			sliderExp.SetValue(exp, need, false, false);
			sliderExp.ShowPartial();
			// With exp 80, need 100 and 50 added, use is 20 and the level rises with 30 left. The
			// next threshold starts from 0 and uses 30.
			int use = Math.Min(need - exp, available);
			int exp_new = exp + use;
			available -= use;
			if (exp_new >= need) {
				level++;
				leveledUp = true;
			}
			// Each segment's animation time is its share of the total gain over 2 s; using 150 of
			// 300 XP gives 1 s. If added is 0, the segment takes no time.
			float ratio = data.added > 0 ? (float)use / data.added : 0f;
			sliderExp.duration = 2f * ratio;
			// Errors from the bar animation are ignored so the remaining segments still play.
			try {
				await sliderExp.SetValue(exp_new, need, true, true);
			}
			catch (Exception) {
			}
		}
		// Gains are listed only when at least one level was gained.
		if (level != data.level) {
			Transform slider = sliderExp.gameObject.transform;
			float x = slider.GetAnchored().x;
			Vector3 to = new Vector3(x, 20);
			await slider.MoveTo(to, 1, EasingFunctions.Quadratic.Out);
			rectGains.Empty();
			foreach (ExpData.AtrGain gain in data.gains) {
				GameObject goBox = UIX.Add("Prefabs/UI/Battle/StatBox", true, rectGains.gameObject);
				GenericSlot slot = goBox.GetComponent<GenericSlot>();
				slot.SetStatIcon(gain.atr);
				slot.SetValue("+" + gain.value.ToString());
			}
		}
	}
}
