/*
 * Displays one row of the tooltip's recipe list. SetMaterial and SetText store the icon, labels
 * and log key, then request a refresh. OnRefreshRequested then copies that stored state into the
 * widgets.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.Utilities;

public class ItemTooltipRecipeRow : StereoBehaviour
{
    [SerializeField] private Image itemIcon;
    [SerializeField] private TextMeshProUGUI itemLabel;
    [SerializeField] private Image professionIcon;
    [SerializeField] private TextMeshProUGUI professionLabel;
    [SerializeField] private GameObject professionIconFrame;

    private Sprite icon;
    private Sprite profIcon;
    private string label;
    private string proflabel;

    private string logkey = "ItemTooltipRecipeRow";
    public override string GetLogKey() { return logkey; }

    public void SetMaterial(DefProfessionRecipeMaterial mat)
    {
        var item = mat.result;
        var amount = mat.amount;
        icon = item.sprite;
        // For example, a result with amount 2 reads "Name [x2]"; the profession label shows the
        // recipe's level.
        label = $"{item.name} [x{amount}]";
        logkey = $"{item.code}_{amount}";

        proflabel = mat.recipe.level.ToString();
        profIcon = mat.profession.sprite;
        
        RequestRefresh();
    }

    public void SetText(string value)
    {
        // A text-only row, such as the overflow note, clears both icons and the profession label
        // so they are hidden.
        icon = null;
        label = value.Translate();
        logkey = value;

        proflabel = null;
        profIcon = null;

        RequestRefresh();
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        itemIcon.sprite = icon;
        // Each widget is hidden when its value is null, so a row shows only what its last setter
        // filled.
        itemIcon.gameObject.SetActive(icon != null);
        itemLabel.text = label;
        itemLabel.gameObject.SetActive(label != null);

        professionIcon.sprite = profIcon;
        professionIcon.SetActive(profIcon != null);
        professionIconFrame.SetActive(profIcon != null);
        professionLabel.text = proflabel;
        professionLabel.gameObject.SetActive(proflabel != null);
    }
}
