/*
 * Fills one skill-card row in an item tooltip with the card's name and sprite, appending a cap
 * such as " [x3]" when max_card is nonzero.
 */
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.Utilities;

public class ItemTooltipCardRow : MonoBehaviour
{
    [SerializeField] private Image imgCard;
    [SerializeField] private TextMeshProUGUI txtName;

    public void SetCard (ItemCard itemCard)
    {
        var cardName = itemCard.card.GetNameWithId();
        if (itemCard.core.max_card != 0)
        {
            cardName += $" [x{itemCard.core.max_card}]";
        }
        txtName.text = cardName;
        imgCard.sprite = itemCard.card.sprite;
    }
}
