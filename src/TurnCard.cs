/*
 * A floating card that passes every pointer click to BattleController's OnCancelPerformed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TurnCard : FloatingCard, IPointerClickHandler
{
    internal override void Start() {
        base.Start();
    }
    public void OnPointerClick(PointerEventData eventData) {
        BattleController.Get().OnCancelPerformed();
    }
}
