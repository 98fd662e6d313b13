/*
 * Shows a player's name, sprite, PvP rank and fame bar out of 100; with full set it waits 1.5
 * seconds, then animates the fame change, carrying into the next or previous rank when the bar
 * overflows.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PVPlayerResult : MonoBehaviour {
	[SerializeField] private TMP_Text txtCharname;
	[SerializeField] private TMP_Text txtFameAdded;
	[SerializeField] private TMP_Text txtFameBar;
	[SerializeField] private TMP_Text txtRank;
	[SerializeField] private SpriteController sprCtrl;
	[SerializeField] private SliderControlller sliderExp;
	[SerializeField] private Image imgFrame;

	public async void SetCore(DBPlayer core, bool full, int added = 0) {
		txtCharname.text = core.name;

		sprCtrl.SetupOutfitUnit(core);
		sprCtrl.SetIdle();
		txtRank.text = Translator.Translate($"$pvp_rank {core.pvp_level}");

		sliderExp.SetValue(core.pvp_fame, 100, false);
		sliderExp.ShowPartial();


		if (!full) {
			txtFameAdded.text = "";
			return;
		}

		string sign = added > 0 ? "+" : "";
		txtFameAdded.text = sign + added.ToString() + " " + Translator.Translate("$pvp_fame");

		sliderExp.easing = EasingFunctions.Cubic.Out;

		await Task.Delay(1500);

		// Example: fame 90 plus 25 gives raw 115, so the bar fills to 100, the rank rises by one
		// and the bar restarts at 0 and runs to 15; fame 10 minus 30 at rank 3 gives raw -20, the
		// bar drains to 0, the rank drops to 2 and the bar runs from 100 to 80.
		int set = core.pvp_fame + added;
		int raw = set;
		int setafter = 0;
		int startafter = 0;

		int rankafter = core.pvp_level;
		if (raw < 0) {
			set = 0;
			// At rank 1 a negative total stops at 0 with no rank change.
			if (rankafter > 1) {
				setafter = 100 + raw;
				startafter = 100;
				rankafter--;
			}
		}
		if (raw >= 100) {
			set = 100;

			startafter = 0;
			setafter = raw - 100;
			rankafter++;
		}

		await sliderExp.SetValue(set, 100, true);

		if (rankafter != core.pvp_level) {
			txtRank.text = Translator.Translate($"$pvp_rank {rankafter}");
			sliderExp.SetValue(startafter, 100, false);
			sliderExp.ShowPartial();

			await sliderExp.SetValue(setafter, 100, true);
		}
	}
}
