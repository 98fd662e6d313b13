/*
 * Crafting window for a single recipe. SetRecipe stores the recipe, opens the window and calls
 * UpdateData. UpdateData lists the materials against the player's inventory and enables the craft
 * button only when crafting is allowed. OnClickCraft works out how many crafts the inventory can
 * pay for, asks for a quantity when that is more than one, and sends the request.
 * ProcessCraftResult then applies the server's item and profession changes, plays a sound and
 * refreshes both this window and the professions recipe list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CraftTableController : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] private ItemTooltip selectedItem;
    [SerializeField] private GameObject goBasicMats;
    [SerializeField] private GameObject goBasicTitle;
    [SerializeField] private GameObject goModifiers;
    [SerializeField] private GameObject goModsTitle;
    [SerializeField] private GameObject goProgressBar;
    [SerializeField] private GameObject goProgressDot;
    [SerializeField] private GameObject goCommon;
    [SerializeField] private GameObject goUncommon;
    [SerializeField] private Button btnCraft;
    [SerializeField] private TextMeshProUGUI txtCraft;
    [SerializeField] private ClickPointer pointerClose;
    /// <summary>
    /// Current recipe, set by SetRecipe. Every other method reads it, so SetRecipe must run first.
    /// </summary>
    DefProfessionRecipe recipe;

    // -----------------------------------------------------
    // TRIGGERS
    void Start () {
        pointerClose.SetOnClick(() => CloseWindow());
        btnCraft.onClick.AddListener(() => OnClickCraft());
    }

    // -----------------------------------------------------
    // VISUAL
    public void OpenWindow() {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.AddWindowStack(this, false);
    }

    public bool CloseWindow() {
        gameObject.TryHide();
        return UIX.RemoveWindowStack(this, false);
    }

    public void SetRecipe(DefProfessionRecipe recipe) {
        this.recipe = recipe;
        OpenWindow();
        UpdateData();
        RequestTranslate();
        TutorialController.Trigger(TutxTrigger.CRAFTING_OPEN);
    }

    /// <summary>
    /// canCraft starts true only when the success chance is above zero. Any material the player
    /// holds too few of clears it, and so does a locked recipe. Short materials also get their
    /// required amount tinted with the negative colour.
    /// </summary>
    private void UpdateData() {
        selectedItem.SetItem(recipe.item);
        selectedItem.Show();

        bool canCraft = recipe.chance > 0;

        goBasicMats.transform.Empty();
        recipe.mats.ForEach(mat => {
            ItemIcon icon = UIX.Add("Prefabs/UI/Professions/MaterialIcon", true, goBasicMats).GetComponent<ItemIcon>();
            PlayerItem yours = MyPlayer.Get().GetItemByItemId(mat.item_id);
            int qty = yours?.core.qty ?? 0;
            bool enough = qty >= mat.amount;

            icon.SetItem(mat.item);
            icon.SetQty(mat.amount, enough ? Color.white : UIX.colorNegativeBright);

            if (!enough) {
                canCraft = false;
            }
        });

        // ----------------------------
        // check lock
        MyPlayer player = MyPlayer.Get();
        if (canCraft && player.IsRecipeLocked(recipe)) {
            canCraft = false;
        }

        goModifiers.transform.Empty();
        goModsTitle.SetActive(false);

        txtCraft.text = Translator.Translate("$craft_action (" + recipe.chance + "% $craft_success)");
        btnCraft.interactable = canCraft;

        // ----------------------------
        // Type Bar
        RarityQuality rarity = recipe.item.GetRarity();
        goProgressDot.SetActive(false);
        goProgressBar.SetActive(false);
        goCommon.SetAlpha(1f);
        goUncommon.SetAlpha(0.2f);
        if (rarity == RarityQuality.UNCOMMON) {
            goCommon.SetAlpha(0.2f);
            goUncommon.SetAlpha(1f);
            goProgressDot.SetActive(true);
            goProgressBar.SetActive(true);
        }
    }

    // ----- ON CLICK
    private async void OnClickCraft() {
        Debug.Log("OnClickCraft()");
        int recipe_id = recipe.id;
        Item item = recipe.item;

        // ------------------------------------
        // check max
        MyPlayer player = MyPlayer.Get();
        // max_qty is the smallest whole number of crafts over all materials. For example, holding
        // 7 of a material that needs 3 gives 2, and holding 1 of another that needs 2 gives 0, so
        // max_qty is 0. With no materials it stays int.MaxValue.
        int max_qty = int.MaxValue;
        recipe.mats.ForEach(mat => {
            PlayerItem yours = player.GetItemByItemId(mat.item_id);
            int qty = yours != null ? Mathf.FloorToInt(yours.core.qty / mat.amount) : 0;
            if (qty < max_qty) { max_qty = qty; }
        });
        
        // ------------------------------------
        // Request multi and check
        int request_qty = 1;
        // The quantity modal appears only when more than one craft is affordable; otherwise
        // exactly one is requested. Cancelling the modal returns before anything is sent.
        if (max_qty > 1) {
            Modal modal = await ModalController.Get().CraftPrepare(max_qty);
            if (!modal.result) {
                return;
            }

            request_qty = modal.numValue;
        }

        // ------------------------------------
        // SERVER STUFF
        WsHelper.BeforeSend("$crafting_item...");
        WsCraftRecipeData remote = await PlayerService.CraftRecipe(recipe_id, request_qty);
        WsHelper.AfterSend(remote, () => {
            ProcessCraftResult(item, remote);
        }, "$craft_item_failed");
    }

    /// <summary>
    /// A failed status plays the failure sound and stops, leaving inventory and the window
    /// unchanged. On success, removed items are applied before added ones. Profession ids 2, 5 and
    /// 6 get their own sounds and the rest use the generic success sound. The window and the
    /// professions list are then rebuilt so counts and the button reflect the new inventory.
    /// </summary>
    private void ProcessCraftResult(Item item, WsCraftRecipeData result) {
        CanvasController.Overlay().HideOverlay();

        if (!result.status) {
            AudioController.Get().PlayUISound(UISoundCode.CRAFT_FAILURE);
            return;
        }

        MyPlayer player = MyPlayer.Get();
        player.ProcessRemovedItemsList(result.removedItems);
        player.ProcessResultList(result.addedItems);
        if (result.profession != null) {
            player.UpdateProfession(result.profession);
        }

        UISoundCode sound = UISoundCode.CRAFT_SUCCESS;
        switch (recipe.profession_id) {
            case 2: sound = UISoundCode.CRAFT_ALCHEMY; break;
            case 5: sound = UISoundCode.CRAFT_WEAPONSMITH; break;
            case 6: sound = UISoundCode.CRAFT_WOODCARVING; break;
        }
        AudioController.Get().PlayUISound(sound);
        ModalController.Get().CraftResult(item, result.success, result.failure);
        TutorialController.Trigger(TutxTrigger.CRAFTRESULT_OPEN);

        UpdateData();
        CanvasController.Professions().UpdateRecipes();
    }
}
