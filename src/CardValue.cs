/*
 * Holds a stat icon, a value and an offset, and writes them to the UI on refresh. The offset only
 * picks the text colour: positive gives the bright positive colour, negative the bright negative
 * one, zero white.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardValue : StereoBehaviour {

	[SerializeField] Image imgIcon;
	[SerializeField] TextMeshProUGUI txtValue;

	string value;
	int offset;
	Sprite icon;
	Color color = Color.white;

	public void SetOffset(int number)
	{
		offset = number;

		if (offset > 0) {
			color = UIX.colorPositiveBright;
		} else if (offset < 0) {
			color = UIX.colorNegativeBright;
		} else {
			color = Color.white;
		}
	}

	public void SetValue(int number)
	{
		SetValue(number.ToString());
	}

	public void SetValue(string text)
	{
		value = text;
	}

	public void SetIcon(Sprite sprite)
	{
		icon = sprite;
	}

	public void SetIcon(string spritename)
	{
		SetIcon(UIX.StatIcon(spritename));
	}

	protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
	{
		if (imgIcon != null && icon != null) {
			imgIcon.sprite = icon;
		}

		if (txtValue != null && value != null) {
			// A plain zero with no offset reads as "--"; a zero that comes with an offset keeps
			// its coloured "0".
			txtValue.text = (value == "0" && offset == 0) ? "--" : value;
			txtValue.color = color;
		}
	}
}
