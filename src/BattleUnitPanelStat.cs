/*
 * Fills one stat row of the unit panel with the stat's icon and its integer value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleUnitPanelStat : MonoBehaviour {

    [SerializeField] TextMeshProUGUI txtValue;
    [SerializeField] Image imgIcon;

    public void SetData (Stat stat, int value) {
        imgIcon.sprite = UIX.StatIcon(Stats.FromStat(stat));
        txtValue.text = value.ToString();
    }

}
