/*
 * Shows one row of the stat preview: the stat icon, the current value, and the new value with an
 * arrow coloured by whether the value rises.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AvatarUnitStat : MonoBehaviour
{
    [SerializeField] private GenericSlot gSlot;
    [SerializeField] private Image imgArrow;
    [SerializeField] private TextMeshProUGUI txtNewValue;

    public void SetStat(string stat)
    {
        gSlot.SetStatIcon(stat);
    }

    public void SetValues(int before, int after)
    {
        gSlot.SetValue(before.ToString("N0"));
        // Equal values count as not rising and get the negative colour.
        imgArrow.color = after > before ? UIX.colorPositiveBright : UIX.colorNegativeBright;
        txtNewValue.text = after.ToString("N0");
    }
}
