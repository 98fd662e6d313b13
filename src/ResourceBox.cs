/*
 * Shows one currency as icon, translated label and amount. Setters only store a value and request
 * a refresh; the refresh draws everything, reading gold and alpha tokens live from the player
 * instead of the stored amount.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceBox : StereoBehaviour {

	[SerializeField]
	private Image imgIcon;

	[SerializeField]
	private GameCurrency type;

	[SerializeField]
	private TextMeshProUGUI txtName;

	[SerializeField]
	private TextMeshProUGUI txtValue;

	private string image;
	private string label;
	private int amount;
	private int offset;

	/// <summary>
	/// Applies the type set in the inspector; a NONE type leaves the box blank.
	/// </summary>
	private void Awake() {
		SetType(type);
	}

	public void SetType(GameCurrency value) {
		if (value == GameCurrency.NONE) {
			return;
		}
		type = value;
		image = UIX.GetCurrencyIconPath(type);
		if (type == GameCurrency.GOLD) {
			SetLabel("$gold_coins");
		}
		if (type == GameCurrency.ALPHATOKENS) {
			SetLabel("$alpha_tokens");
		}
		// Other currencies get a label only when their name splits on '_' into exactly two parts
		// with "ESSENCE" second: a name like X_ESSENCE gets "$x_essence".
		string typeStr = type.ToString();
		string[] split = typeStr.Split('_');
		if (split.Count() == 2 && split[1] == "ESSENCE") {
			SetLabel("$" + typeStr.ToLower());
		}
	}

	public void SetLabel(string value) {
		label = value;
		RequestRefresh();
	}

	public void SetValue(int value) {
		amount = value;
		RequestRefresh();
	}

	public void SetOffset(int value) {
		offset = value;
		RequestRefresh();
	}

	/// <summary>
	/// Skipped until SetType has given an icon path. The shown value is amount + offset: amount 120
	/// with offset -20 displays 100.
	/// </summary>
	protected override void OnRefreshRequested(List<int> types) {
		if (image == "" || image == null) {
			return;
		}
		imgIcon.sprite = UIX.LoadSprite(image);
		txtName.text = Translator.Translate(label);

		if (type == GameCurrency.GOLD) {
			amount = MyPlayer.Get().GetGold();
		}
		if (type == GameCurrency.ALPHATOKENS) {
			amount = MyPlayer.Get().GetTokens();
		}

		int qty = amount + offset;
		txtValue.text = qty.ToCurrency();
	}
}
