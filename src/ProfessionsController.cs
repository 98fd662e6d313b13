/*
 * Professions window. It shows one tab per profession, the selected profession's XP, its recipes
 * and its resources, and it hosts the crafting window. Opening it rebuilds the tabs and re-selects
 * the last selected profession. UpdateRecipes rebuilds the list and is also called by the crafting
 * window after a craft, so it must only run once a profession has been selected.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfessionsController : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] private GameObject goProfessions;
    [SerializeField] private GameObject prefabProfessionIcon;
    [SerializeField] private TextMeshProUGUI txtTitle;
    [SerializeField] private TextMeshProUGUI txtLevel;
    [SerializeField] private SliderControlller sliderXP;
    [SerializeField] private GameObject goRecipes;
    [SerializeField] private CraftTableController craftCtrl;
    [SerializeField] private Button btnBack;
    private List<ProfessionIcon> pIcons = new List<ProfessionIcon>();
    /// <summary>
    /// Static, so the chosen tab survives closing and reopening the window.
    /// </summary>
    private static DefProfession selectedProfession;

    // -----------------------------------------------------
    // TRIGGERS
    void Start () {
        // ------------------------------------------------------
        // Buttons
        btnBack.onClick.AddListener(() => { CloseWindow(); });
    }

    // -----------------------------------------------------
    // VISUAL
    public void OpenWindow() {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this, true);
        UpdateData();
    }

    /// <summary>
    /// Closing also closes the crafting window, so it is never left open on its own.
    /// </summary>
    public bool CloseWindow() {
        gameObject.TryHide();
        craftCtrl.CloseWindow();
        UIX.DisableCommands();
        return UIX.RemoveWindowStack(this, true);
    }

    public static void RequestClose() {
        ProfessionsController win = CanvasController.Professions();
        if (win != null && win.gameObject.activeSelf) {
            win.CloseWindow();
        }
    }

    private void UpdateData() {
        txtTitle.text = "$professions";
        SetProfessionList();
    }

    /// <summary>
    /// Icons left in the container are removed by name only while no icon has been created yet.
    /// Sorting reorders the shared Client.DB.profession list in place.
    /// </summary>
    private void SetProfessionList() {
        if (pIcons.Count == 0) {
            goProfessions.transform.EmptyByName("ProfessionIcon");
        }

        List<DefProfession> professions = Client.DB.profession;
        professions.Sort((DefProfession a, DefProfession b) => { return a.position.CompareTo(b.position); });
        professions.ForEach(UpsertProfessionIcon);

        // With no earlier selection, at least one profession must exist or professions[0] throws.
        SelectProfession(selectedProfession ?? professions[0]);
    }

    /// <summary>
    /// Each profession id gets one icon, created and wired once. Later calls only refresh its
    /// level.
    /// </summary>
    private void UpsertProfessionIcon(DefProfession profession) {
        ProfessionIcon tab = pIcons.Find(x => x.profession.id == profession.id);
        if (tab == null) {
            tab = UIX.Add(prefabProfessionIcon, goProfessions, true).Unclone().GetComponent<ProfessionIcon>();
            tab.SetProfession(profession);
            tab.pointer.SetOnClick(() => SelectProfession(profession));
            pIcons.Add(tab);
            return;
        }
        tab.UpdateData();
    }

    private void SelectProfession(DefProfession profession) {
        Debug.Log("SelectProfession(" + profession.name + ")");
        selectedProfession = profession;

        txtTitle.text = Translator.Translate("$professions / " + profession.name);
        pIcons.ForEach(pi => pi.SetSelected(profession));
        UpdateRecipes();
        RequestTranslate();
    }

    /// <summary>
    /// The XP slider compares current experience with the amount the profession's GetExpLevel
    /// returns for the player's level. Recipes are ordered by position and resources by level, with
    /// recipes first. Only recipe rows open the crafting window; resource rows get no click
    /// callback. Each tutorial trigger fires only when its list is non-empty.
    /// </summary>
    public void UpdateRecipes() {
        goRecipes.transform.Empty();

        // ------------------------------
        // Show XP
        PlayerProfession pProf = MyPlayer.Get().GetProfessionByProfessionId(selectedProfession.id);
        sliderXP.SetValue(pProf.core.experience, selectedProfession.GetExpLevel(pProf.core.level));
        sliderXP.ShowPartial();
        txtLevel.text = Translator.Translate("$level " + pProf.core.level);

        // ------------------------------
        // Sort Recipes
        List<DefProfessionRecipe> recipesList = Client.DB.profession_recipe.FindAll(x => x.profession_id == selectedProfession.id);
        recipesList.Sort((DefProfessionRecipe a, DefProfessionRecipe b) => { return a.position.CompareTo(b.position); });
        recipesList.ForEach(r => {
            UIX.Add("Prefabs/UI/Professions/ProfessionRecipe", true, goRecipes).GetComponent<ProfessionRecipe>().SetRecipe(r, () => {
                ClickOpenRecipe(r);
            });
        });

        List<DefProfessionResource> resourcesList = Client.DB.profession_resource.FindAll(x => x.profession_id == selectedProfession.id);
        resourcesList.Sort((DefProfessionResource a, DefProfessionResource b) => { return a.level.CompareTo(b.level); });
        resourcesList.ForEach(r => {
            UIX.Add("Prefabs/UI/Professions/ProfessionResource", true, goRecipes).GetComponent<ProfessionRecipe>().SetResource(r);
        });

        if (resourcesList.Count > 0) {
            TutorialController.Trigger(TutxTrigger.PROFESSION_GATHER_OPEN);
        }
        if (recipesList.Count > 0) {
            TutorialController.Trigger(TutxTrigger.PROFESSION_CRAFT_OPEN);
        }
    }

    private void ClickOpenRecipe(DefProfessionRecipe recipe) {
        craftCtrl.OpenWindow();
        craftCtrl.SetRecipe(recipe);
    }
}
