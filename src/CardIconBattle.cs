/*
 * Adds cooldown and amount labels to the battle icon: after the base refresh the art is darkened,
 * then a card on cooldown shows turns left (cooldown 2 gives "2t") while a ready card is lit and
 * shows its amount, such as "x3".
 */
using TMPro;
using UnityEngine;

public class CardIconBattle : CardIcon {

	[SerializeField] TextMeshProUGUI txtCooldown;
	[SerializeField] TextMeshProUGUI txtAmount;

	protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
	{
		base.OnRefreshRequested(types);

		txtCooldown.text = "";
		txtAmount.text = "";
		imgArt.color = UIX.colorDark;

		Debug.Log("CardIconBattle.OnRefreshRequested() bCard is "+(bCard != null ? "set" : "null"));
		Debug.Log($"amount={bCard?.core.amount}, cooldown={bCard?.core.cooldown}");

		if (bCard == null) return;

		if (bCard.core.cooldown > 0) {
			txtCooldown.text = $"{bCard.core.cooldown}t";
		} else {
			imgArt.color = Color.white;
			txtAmount.text = $"x{bCard.core.amount}";
		}
	}

}
