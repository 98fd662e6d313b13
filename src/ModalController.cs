/*
 * Singleton factory for Modal dialogs. Each public method instantiates the modal prefab,
 * configures its sections and buttons, opens it, and records it as the newest entry in a list of
 * open modals. The Wait variants then await the modal's done flag and return its result, or the
 * modal itself so callers can read values after it closes. Closing a modal calls back into Remove,
 * which destroys it and makes the last remaining modal current again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ModalController : MonoBehaviour
{
    /// <summary>
    /// The most recently added modal still open; GetModal returns it.
    /// </summary>
    private Modal modal;
    private string defaultOk = "$ok";
    private string defaultYes = "$yes";
    private string defaultNo = "$no";
    private static ModalController _this;
    /// <summary>
    /// Open modals in creation order; Remove drops entries and RemoveAll drains the list.
    /// </summary>
    private List<Modal> modals = new List<Modal>();

    public static async Task<ModalController> GetWait()
    {
        while (_this == null)
        {
            // Polls every 50 ms until an instance has run Awake.
            await Task.Delay(TimeSpan.FromMilliseconds(50));
        }
        return _this;
    }

    public static ModalController Get() {
        if (_this == null) {
            // Falls back to adding a controller to the object named Canvas, whose Awake also
            // registers it.
            _this = GameObject.Find("Canvas").AddComponent<ModalController>();
        }
        return _this;
    }

    void Awake() {
        _this = this;
    }

    void OnDestroy()
    {
        _this = null;
    }

    Modal Add(Modal modal)
    {
        this.modals.Add(modal);
        this.modal = modal;
        return modal;
    }

    public Modal GetModal() {
        return this.modal;
    }

    public void RemoveAll()
    {
        while (modals.Count > 0) {
            Debug.Log("ModalController.RemoveAll() " + modals.Count);
            // Each CloseWindow calls back into Remove, which shrinks the list, so the loop ends
            // once every modal has closed.
            modals[0].CloseWindow();
        }
    }

    public void Remove(Modal modal) {        
        this.modals.Remove(modal);
        UIX.SafeDestroy(modal);
        // The newest remaining modal becomes current, or null when none are left.
        this.modal = this.modals.Count > 0 ? this.modals[this.modals.Count - 1] : null;
    }

    Modal Create() {
        return UIX
            .Add("Prefabs/UI/Modal/_Modal", true, this.gameObject)
            .GetComponent<Modal>();
    }

    public async Task WaitAlert(string title, string message, string ok = null)
    {
        await Alert(title, message, ok).WaitDone();
    }

    public Modal Alert(string title, string message, string ok = null, System.Action onOk = null) {
        if (ok == null) ok = defaultOk;
        var modal = Create();
        modal.SetTitle(title);
        modal.SetDescription(message);
        modal.SetOk(ok, () => {
            onOk?.Invoke();
        });
        // An alert has only the Ok button; the optional onOk runs when it is pressed.
        modal.ToogleNo(false);
        modal.OpenWindow();
        return Add(modal);
    }

    public async Task<bool> WaitConfirm(string title, string message, string ok = null, string no = null, ConfirmMode mode = ConfirmMode.NORMAL, UISoundCode okSound = UISoundCode.CLICK_ACTION)
    {
        // No callback is passed; the outcome comes from the modal's result flag once it closes.
        var modal = Confirm(title, message, ok, no, null, mode);
        modal.SetOkSound(okSound);
        return await modal.WaitResult();
    }

    public Modal Confirm(string title, string message, string ok = null, string no = null, System.Action<bool, Modal> onAction = null, ConfirmMode mode = ConfirmMode.NORMAL) {
        if (ok == null) ok = defaultYes;
        if (no == null) no = defaultNo;
        var modal = Create();
        modal.SetTitle(title);
        modal.SetDescription(message);
        modal.SetMode(mode);
        // Both callbacks report the choice together with the modal, so a handler can read its
        // state.
        modal.SetOk (ok, () => { onAction?.Invoke(true, modal); });
        modal.SetNo (no, () => { onAction?.Invoke(false, modal); });
        modal.OpenWindow();
        TutorialController.Trigger(TutxTrigger.OPEN_MODAL);
        return Add(modal);
    }

    public async Task<Modal> WaitPrompt(string title, string message, string placeholder = null, string ok = null, string no = null, Action<Modal> with = null)
    {
        var modal = Prompt(title, message, placeholder, ok, no);        
        // Runs before awaiting, so callers can add sections or callbacks to the open prompt.
        with?.Invoke(modal); 

        await modal.WaitDone();
        return modal;
    }

    public Modal Prompt(string title, string message, string placeholder = null, string ok = null, string no = null, System.Action<bool> onAction = null) {
        if (ok == null) ok = defaultYes;
        if (no == null) no = defaultNo;
        var modal = Create();
        modal.EnableTextArea(placeholder);
        modal.SetTitle(title);
        modal.SetDescription(message);
        modal.SetOk (ok, () => { onAction?.Invoke(true); });
        modal.SetNo (no, () => { onAction?.Invoke(false); });
        // onAlways copies the text into txtValue before the window closes, so it is readable after
        // WaitPrompt returns.
        modal.SetAlways (() => { modal.GetTextAreaValue(); });
        modal.OpenWindow();
        modal.FocusText();
        return Add(modal);
    }

    public async Task<Modal> WaitShopSell(PlayerItem pItem, int max) {
        var modal = Create();
        modal.SetOkSound(UISoundCode.SHOP_SELL);
        Item item = pItem.item;
        // Selling starts at the full owned amount, while buying starts at one.
        int initialValue = max;
        ShopGeneric(modal, $"$selling_item: " + item.core.name, "$selling_item_amount", item, item.core.sell_value, 1, max, initialValue);
        await modal.WaitDone();
        return modal;
    }

    public async Task<Modal> WaitAmount(PlayerItem pItem, int max, string prefix = "") {
        var modal = Create();
        Item item = pItem.item;
        int initialValue = max;
        string txItemName = pItem.item.core.name;

        string txtDefault = prefix != "" ? Translator.Translate(prefix) + " " + txItemName : txItemName;
        modal.SetTitle(txtDefault);
        modal.SetDescription("");
        modal.SetOk("$confirm");
        modal.SetNo("$cancel");
        // Reads the amount into numValue before closing, so the caller reads it from the returned
        // modal.
        modal.SetAlways(() => 
        {            
            modal.GetNumericValue();
            Remove(modal);  
        });
        // A unit price of 0 means no cost suffix; the amount ranges over 1..max and starts at max.
        modal.EnableNumericSlider(0, 1, max, initialValue);
        // Reparented to the main canvas and moved last so it draws above other UI.
        modal.transform.SetParent(CanvasController.Get().transform);
        modal.transform.SetAsLastSibling();      
        modal.OpenWindow();
        Add(modal);
        await modal.WaitDone();

        return modal;
    }

    public async Task<Modal> WaitShopBuy(ShopItem sItem)
    {
        var modal = Create();
        modal.SetOkSound(UISoundCode.SHOP_BUY);
        Item item = sItem.item;
        int money = MyPlayer.Get().GetGold();
        int moneyPer = item.core.buy_value;
        // Integer division already floors; for example, 250 gold at 60 each gives 4.
        int maxBuyable = Mathf.FloorToInt(money/moneyPer);
        int maxStock = sItem.core.stock;
        // Stock caps the amount only when the item has a positive max_stock; for example, 4
        // affordable with stock 2 gives 2.
        if (sItem.core.max_stock > 0 && maxBuyable > maxStock)  maxBuyable = maxStock;
        int initialValue = 1;
        ShopGeneric(modal, $"$buying_item: " + item.core.name, "$buying_item_amount", item, item.core.buy_value, 1, maxBuyable, initialValue);
        await modal.WaitDone();
        
        return modal;
    }

    private Modal ShopGeneric(Modal modal, string title, string message, Item item, int itemValue, int minValue, int maxValue, int defValue)
    {
        modal.SetTitle(title);
        // The amount hint shows only when more than one unit can be chosen, matching when the
        // slider appears.
        modal.SetDescription(maxValue > 1 ? message : "");
        modal.SetOk("$confirm");
        modal.SetNo("$cancel");
        modal.SetAlways(() =>
        {            
            modal.GetNumericValue();
            Remove(modal);  
        });
        modal.EnableItemShop(item, itemValue);
        modal.EnableNumericSlider(itemValue, minValue, maxValue, defValue);
        modal.transform.SetParent(CanvasController.Get().transform);
        modal.transform.SetAsLastSibling();       
        modal.OpenWindow();
        return Add(modal);
    }

    public async Task<Modal> CraftPrepare(int maxValue)
    {
        var modal = Create();
        modal.SetTitle("$crafting_table");
        modal.SetDescription("$craft_item_pick_amount");
        modal.SetOk("$confirm");
        modal.SetNo("$cancel");
        modal.SetAlways(() => 
        {            
            modal.GetNumericValue();
            Remove(modal);  
        });
        // Defaults to the maximum craftable count, with no unit price.
        modal.EnableNumericSlider(0, 1, maxValue, maxValue);
        modal.OpenWindow();
        var added = Add(modal);
        await modal.WaitDone();
        return added;
    }    

    public Modal CraftResult(Item item, int success, int failure) {
        var modal = Create();
        modal.SetTitle("$craft_item_result");
        // A null description hides the description text.
        modal.SetDescription(null);
        modal.SetOk("$done", null);
        modal.EnableCraft(item, success, failure);
        modal.ToogleNo(false);
        modal.OpenWindow();
        return Add(modal);
    }

    public Modal ShowNewItems(string title, string description, List<ModalNewItem> itemsAdded)
    {
        var modal = Create();
        modal.SetTitle(title);
        modal.SetDescription(description);
        modal.EnableItemsAdded(itemsAdded);
        modal.SetOk("$done", null);
        modal.ToogleNo(false);
        modal.OpenWindow();
        return Add(modal);
    }

    public async Task<bool> WaitConfirmUnlockRecipe(int recipe_id)
    {
        var modal = Create();
        // Looks up the recipe and builds its product item for the tooltip; the item name is
        // appended to the description key after "@".
        DefProfessionRecipe dbrecipe = Client.DB.profession_recipe.Find(x => x.id == recipe_id);
        Item item = new Item(Client.DB.item.Find(x => x.id == dbrecipe.item_id));
        modal.SetTitle("$unlock_recipe");
        modal.SetDescription("$unlock_recipe_description@" + item.core.name);
        modal.SetOk("$yes");
        modal.SetNo("$no");
        modal.EnableItem(item);
        modal.OpenWindow();
        Add(modal);
        return await modal.WaitResult();
    }
}
