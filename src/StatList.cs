/*
 * Fills its GameObject with stat boxes, one per AddStat or AddAtr call, each with an icon, a
 * formatted value and a color; Empty removes them all.
 */
using System.Collections.Generic;

using UnityEngine;

public class StatList : MonoBehaviour {

	private Dictionary<Stat, string> statIcons = new Dictionary<Stat, string>();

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

	public void Empty() {
		transform.Empty();
	}

	/// <summary>
	/// Converts the Stat to its attribute string with Stats.FromStat and formats it as AddAtr does.
	/// </summary>
	public void AddStat(Stat stat, float value, bool signed = false, bool colored = false) {
		string atr = Stats.FromStat(stat);
		AddAtr(atr, value, signed, colored);
	}

	/// <summary>
	/// The "TELEPORT" attribute adds no box. With signed, positive values get "+" and 0 shows "±0",
	/// while negatives keep their own minus; colored tints only nonzero values, so -3 uses
	/// colorNegativeBright and 0 stays white.
	/// </summary>
	public void AddAtr(string atr, float value, bool signed = false, bool colored = false) {
		if (atr == "TELEPORT") {
			// skip for teleport items
			return;
		}

		string valueStr = value + "";
		if (signed) {
			if (value > 0) {
				valueStr = "+" + value;
			} if (value == 0) {
				valueStr = "±0";
			}
		}

		Color color = colored && value != 0 ? (value > 0 ? UIX.colorPositiveBright : UIX.colorNegativeBright) : Color.white;

		GenericSlot slot = UIX.Add("Prefabs/UI/Battle/StatBox", true, gameObject).GetComponent<GenericSlot>();
		slot.SetStatIcon(atr);
		slot.SetValue(valueStr);
		slot.SetColor(color);
	}
}
