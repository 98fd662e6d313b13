using TMPro;
using UnityEngine;

/// <summary>
/// Tooltip row with a text on the left and one on the right; an emptied row is hidden until the
/// next SetText.
/// </summary>
public class ItemTooltipInfo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtLeft;
    [SerializeField] private TextMeshProUGUI txtRight;

    public void SetText(string left, string right)
    {
        txtLeft.text = left;
        txtRight.text = right;
        gameObject.SetActive(true);
    }

    public void SetEmpty()
    {
        txtLeft.text = "";
        txtRight.text = "";
        gameObject.SetActive(false);
    }
}
