/*
 * One row in the professions list, used for both craftable recipes and gatherable resources.
 * SetRecipe shows level, chance, experience and materials, colour-coded by chance, and hides
 * materials when the player has the recipe locked. SetResource shows gather time instead and never
 * locks. Clicks reach the callback only when the row is not locked.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

public class ProfessionRecipe : ImprovedMonoBehavior
{
    [SerializeField] private GameObject goMaterials;
    [SerializeField] private GameObject goLocked;
    [SerializeField] public ItemTooltipHandler tooltipHandler;
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtLevel;
    [SerializeField] private TextMeshProUGUI txtChance;
    [SerializeField] private TextMeshProUGUI txtMultiExp;
    [SerializeField] private ItemIcon recipeIcon;
    [SerializeField] public Button button;
    public DefProfessionRecipe recipe;
    Action onClickCallback;
    private bool locked = false;

    void Start() {
        if (button != null) {
            button.onClick.AddListener(OnClickButton);
        }
    }

    public void SetRecipe(DefProfessionRecipe pRecipe, Action callback) {
        recipe = pRecipe;
        SetOnClick(callback);

        recipeIcon.SetItem(pRecipe.item);
        recipeIcon.SetQty(1);
        pRecipe.item.SetNameTo(txtName);
        txtLevel.text = "$lvl " + pRecipe.level;
        txtChance.text = pRecipe.chance > 0 ? pRecipe.chance + "%" : "----";
        SetExperience(pRecipe.level, pRecipe.exp_multiplier);

        Color txtColor = Color.white;
        // Later checks override earlier ones, so the lowest matching threshold wins. For example,
        // chance 40 passes the 75 and 50 checks but not 25, so it gets the second shade. Chance 0
        // or below gets the strongest one.
        if (pRecipe.chance <= 75) { txtColor = UIX.GetColor("#FFE0E7"); }
        if (pRecipe.chance <= 50) { txtColor = UIX.GetColor("#FFC2CF"); }
        if (pRecipe.chance <= 25) { txtColor = UIX.GetColor("#FFA3B7"); }
        if (pRecipe.chance <= 0) { txtColor = UIX.GetColor("#FF849F"); }
        txtLevel.color = txtColor;
        txtChance.color = txtColor;

        MyPlayer player = MyPlayer.Get();
        goMaterials.transform.Empty();
        // Sorts the recipe's own material list in place by position, so later readers of
        // pRecipe.mats see it ordered.
        pRecipe.mats.Sort((DefProfessionRecipeMaterial a, DefProfessionRecipeMaterial b) => { return a.position.CompareTo(b.position); });
        locked = player.IsRecipeLocked(pRecipe);
        if (locked) {
            tooltipHandler.Setup(pRecipe);
        }
        // Locked recipes show placeholder icons with qty 0 instead of the real materials. The
        // enough flag is read from each material rather than computed here.
        pRecipe.mats.ForEach(mat => {
            ItemIcon icon = UIX.Add("Prefabs/UI/Professions/MaterialIcon", true, goMaterials).GetComponent<ItemIcon>();
            if (locked) {
                icon.SetImage("placeholder");
                icon.SetQty(0);
            } else {
                icon.SetItem(mat.item);
                icon.SetQty(mat.amount, mat.enough ? Color.white : UIX.colorNegativeBright);
            }
        });

        goLocked.SetActive(locked);
        RequestTranslate();
    }

    /// <summary>
    /// Experience is level × multiplier × 10. For example, level 3 with multiplier 1.5 shows "+45
    /// EXP".
    /// </summary>
    private void SetExperience(int level, float multiplier) {
        float exp = level * multiplier * 10;
        txtMultiExp.text = string.Format("+{0} EXP", exp);
    }

    public void SetResource(DefProfessionResource pResource) {
        recipeIcon.SetItem(pResource.item);
        recipeIcon.SetQty(1);
        pResource.item.SetNameTo(txtName);
        // A gather time above zero shows with one decimal, for example 2.5 becomes "2.5s". Zero or
        // less shows "----" in the negative colour.
        bool hasDuration = pResource.gather > 0;
        txtLevel.text = "$lvl " + pResource.level;
        txtChance.text = hasDuration ? pResource.gather.ToString("F1") + "s" : "----";
        SetExperience(pResource.level, 1);

        Color txtColor = hasDuration ? Color.white : UIX.colorNegativeBright;
        txtLevel.color = txtColor;
        txtChance.color = txtColor;

        goMaterials.transform.Empty();

        goLocked.SetActive(false);
        RequestTranslate();
    }

    public void SetOnClick(Action callback) {
        onClickCallback = callback;
    }

    private void OnClickButton() {
        if (locked) {
            return;
        }

        onClickCallback?.Invoke();
    }
}
