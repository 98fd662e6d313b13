/*
 * Drives one reusable dialog window. Callers switch on optional sections (text area, numeric
 * slider with a cost line, checkbox, item tooltip, cards, crafting results, added items), then set
 * the title, description and button callbacks before opening it. Ok and No both run onAlways
 * first, then their own callback, then close. Closing hides the window, removes it from
 * ModalController and the UI window stack, and sets done, which WaitDone and WaitResult poll.
 * While enabled, D-pad inputs from the shared UI action map step the numeric amount within
 * minValue and maxValue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Sirenix.Utilities;

public class Modal : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] public GameObject goContent;
    [SerializeField] public GameObject goTextArea;
    [SerializeField] public GameObject goNumeric;
    [SerializeField] public GameObject goItem;
    [SerializeField] public GameObject goToggle;
    [SerializeField] RectTransform rectContent;
    [SerializeField] RectTransform rectInfo;
    [SerializeField] TextMeshProUGUI txTitle;
    [SerializeField] TextMeshProUGUI txDescription;
    [SerializeField] TextMeshProUGUI txtPlaceholder;
    [SerializeField] TextMeshProUGUI txBtnOk;
    [SerializeField] TextMeshProUGUI txBtnNo;
    [SerializeField] ToggleButton tgButton;
    [SerializeField] Image imgBtnOk;
    [SerializeField] Image imgBtnNo;
    [SerializeField] TMP_InputField inputTextArea;
    [SerializeField] TMP_InputField inputNumeric;
    [SerializeField] Slider slider;
    [SerializeField] Button btnOk;
    [SerializeField] Button btnNo;
    [SerializeField] ClickPointer pointerOk;
    [SerializeField] ClickPointer pointerNo;
    [SerializeField] FloatingCard floatingCard;
    [SerializeField] FloatingCard floatingCardUpgrade;
    [SerializeField] Image imgBestFit;
    [SerializeField] GameObject goSlider;
    [SerializeField] GameObject goTitleSlider;
    [SerializeField] TextMeshProUGUI txtMinSlider;
    [SerializeField] TextMeshProUGUI txtMaxSlider;
    [SerializeField] TextMeshProUGUI txtTitleSlider;
    [SerializeField] GameObject goResource;
    [SerializeField] GameObject goTitleResource;
    [SerializeField] Image imgResource;
    [SerializeField] TextMeshProUGUI txtResource;
    [SerializeField] TextMeshProUGUI txtTitleResource;
    [SerializeField] GameObject goItemsAdded;
    /// <summary>
    /// Crafting result section; EnableCraft activates its root and shows each icon only when its
    /// count is above zero.
    /// </summary>
    public ModalCrafting crafting;

    [Serializable]
    public class ModalCrafting
    {
        [SerializeField] public GameObject goCrafting;
        [SerializeField] public GameObject goCraftSuccess;
        [SerializeField] public GameObject goCraftFailure;
        [SerializeField] public ItemIcon iconCraftSuccess;
        [SerializeField] public ItemIcon iconCraftFailure;
    }

    /// <summary>
    /// Becomes true only in CloseWindow; WaitDone polls it, so awaiters keep waiting until the
    /// window closes.
    /// </summary>
    private bool done = false;
    /// <summary>
    /// Set from the input field on submit when the edit was canceled; the next text change then
    /// restores lastValue instead of keeping the new text, and the flag resets.
    /// </summary>
    private bool wasCanceled = false;
    /// <summary>
    /// True only after TriggerOk; TriggerNo sets it false, and a window closed any other way keeps
    /// its prior value, which is what WaitResult returns.
    /// </summary>
    public bool result = false;
    private string title;
    private string description = "?";
    /// <summary>
    /// Last accepted text of the text area; once it is non-empty, TriggerNo ignores calls that are
    /// not button clicks.
    /// </summary>
    public string lastValue = "";
    /// <summary>
    /// Filled by GetTextAreaValue with the trimmed text; Prompt wires that call into onAlways so
    /// the text is read before the window closes.
    /// </summary>
    public string txtValue = "";
    /// <summary>
    /// Cache written by GetNumericValue; OffsetAmountBy reads it right after refreshing it.
    /// </summary>
    public int numValue = 0;
    public System.Action onClickOk;
    public System.Action onClickNo;
    /// <summary>
    /// Runs before onClickOk or onClickNo on either button path, so it can read the inputs while
    /// the fields still exist.
    /// </summary>
    public System.Action onAlways;
    /// <summary>
    /// Static and shared: each enabled instance overwrites it with the UI action map and subscribes
    /// its own handlers, and UnsetActions removes this instance's handlers from whatever map it
    /// currently holds.
    /// </summary>
    public static ActionsInput.UIActions actions = null;
    private void Awake()
    {
    }


    /// <summary>
    /// Per-unit cost multiplied by the chosen amount in UpdateAmount; zero means no per-unit suffix
    /// is shown.
    /// </summary>
    public int eachValue = 0;
    /// <summary>
    /// Bounds for D-pad stepping; a maxValue above 1 also decides whether the per-unit suffix
    /// appears.
    /// </summary>
    public int minValue = 0;
    public int maxValue = 0;

    public override void OnEnable()
    {
        base.OnEnable();
        // Subscription is asynchronous, so the D-pad handlers attach only once Controls is
        // available, possibly after this frame.
        SetupActions();
    }

    private void Start()
    {
        // Button clicks pass true, so the focus guards in TriggerOk and TriggerNo never block
        // them.
        btnOk.onClick.AddListener(() => { TriggerOk(true); });
        btnNo.onClick.AddListener(() => { TriggerNo(true); });
        inputTextArea.onValueChanged.AddListener((value) =>
        {
            // After a canceled submit the change is rolled back to the last accepted text; that
            // assignment fires this listener again, which just records the same lastValue because
            // the flag is already cleared.
            if (wasCanceled)
            {
                wasCanceled = false;
                inputTextArea.text = lastValue;
                return;
            }
            lastValue = value;
        });

        inputTextArea.onTextSelection.AddListener((value, start, end) =>
        {
            // Selecting text means editing resumed, so a stale cancel flag must not revert the
            // next change.
            wasCanceled = false;
        });

        inputTextArea.onSubmit.AddListener((value) =>
        {
            // Records whether the field closed by cancel rather than confirm; the value-changed
            // listener acts on it.
            wasCanceled = inputTextArea.wasCanceled; 
        });
    }

    private void OnDisable()
    {
        // Unsubscribing keeps the shared static action map from calling into a disabled instance.
        UnsetActions();
    }

    private void OnDestroy()
    {
        UnsetActions();
    }

    private async void SetupActions()
    {
        // Overwrites the static map, so every instance ends up working with the most recently
        // fetched one.
        actions = (await Controls.GetWait()).actionsInput.UI;
        actions.DPAD_Up.performed += OnUpPerformed;
        actions.DPAD_Down.performed += OnDownPerformed;
        actions.DPAD_Right.performed += OnRightPerformed;
        actions.DPAD_Left.performed += OnLeftPerformed;
    }

    /// <summary>
    /// Up and Right add one, Down and Left subtract one; a MissingReferenceException means the
    /// Unity object behind the handler is gone, so the handlers are detached.
    /// </summary>
    private void OnUpPerformed          (InputAction.CallbackContext cb) {
        try {
            Debug.Log(this.name + " modal got a up input");
            OffsetAmountBy(1);
        }
        catch (MissingReferenceException) {
            UnsetActions();
        }
    }
    private void OnDownPerformed     (InputAction.CallbackContext cb) {
        try {
            Debug.Log(this.name + " modal got a down input");
            OffsetAmountBy(-1);
        }
        catch (MissingReferenceException) {
            UnsetActions();
        }
    } 
    private void OnRightPerformed     (InputAction.CallbackContext cb) {
        try {
            Debug.Log(this.name + " modal got a right input");
            OffsetAmountBy(1);
        }
        catch (MissingReferenceException) {
            UnsetActions();
        }
    }
    private void OnLeftPerformed     (InputAction.CallbackContext cb)  {
        try {
            Debug.Log(this.name + " modal got a left input");
            OffsetAmountBy(-1);
        }
        catch (MissingReferenceException) {
            UnsetActions();
        }
    }
    private void UnsetActions()
    {
        actions.DPAD_Up.performed -= OnUpPerformed;
        actions.DPAD_Down.performed -= OnDownPerformed;
        actions.DPAD_Right.performed -= OnRightPerformed;
        actions.DPAD_Left.performed -= OnLeftPerformed;       
    }

    public void OpenWindow()
    {
        // Shows the window, enables UI commands and pushes it onto the window stack; CloseWindow
        // reverses each step.
        gameObject.ForceShowFast();
        UIX.EnableCommands();
        UIX.AddWindowStack(this);
    }

    public bool CloseWindow()
    {
        // Set first so awaiters resume even though the object is destroyed through Remove below.
        done = true;
        gameObject.TryHide();
        ModalController.Get().Remove(this);
        UIX.DisableCommands();

        // TriggerOk and TriggerNo clear onClickNo beforehand, so this fires only when the window
        // is closed by another path.
        this.onClickNo?.Invoke();

        return UIX.RemoveWindowStack(this);
    }

    public void CloseByNoOrEsc()
    {
        // Route for the No button and escape: the panel-close sound plays before the shared close.
        AudioController.Get().PlayUISound(UISoundCode.PANEL_CLOSE);
        CloseWindow();
    }

    public Button GetButtonOk()
    {
        return btnOk;
    }

    public void SetTitle(string value)
    {
        this.title = value;
        // The raw key is kept for GetTitle and IsTitle, while the label shows its translation.
        txTitle.text = Translator.Translate(value);
    }

    public string GetTitle()
    {
        return title;
    }

    public bool IsTitle(string value)
    {
        return value == title;
    }

    public void SetDescription(string value)
    {
        this.description = value;
        this.txDescription.text = Translator.Translate(value);
        // A null description hides the text object; an empty string keeps it visible.
        this.txDescription.gameObject.SetActive(value != null);
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetOk(string value, System.Action action = null)
    {
        txBtnOk.text = Translator.Translate(value);
        // Replaces any earlier Ok callback; passing no action leaves Ok with none.
        this.onClickOk = action;
    }

    public void SetOkSound(UISoundCode code)
    {
        pointerOk.onClickSound = code;
    }

    /// <summary>
    /// Parses the numeric input on every read and updates numValue as a side effect.
    /// </summary>
    public int value
    {
        get
        {
            return GetNumericValue();
        }
    }

    public void EnableCraft(Item item, int success, int failure)
    {
        crafting.goCrafting.SetActive(true);

        crafting.iconCraftSuccess.SetItem(item);
        crafting.iconCraftSuccess.SetQty(success);
        crafting.iconCraftSuccess.SetGlow("#07D0FF");
        // Each icon appears only for a positive count, so a craft with zero failures shows just
        // the success icon.
        crafting.iconCraftSuccess.SetActive(success > 0);

        crafting.iconCraftFailure.SetItem(item);
        crafting.iconCraftFailure.SetQty(failure);
        crafting.iconCraftFailure.SetGlow("#FF5707");
        crafting.iconCraftFailure.SetActive(failure > 0);
    }

    public void EnableCard(Card card)
    {
        this.floatingCard.SetCard(card);
        this.floatingCard.gameObject.SetActive(true);
    }

    public void EnableCardUpgrade(Card card, PlayerUnit pUnit)
    {        
        this.floatingCardUpgrade.SetCard(card);
        this.floatingCardUpgrade.gameObject.SetActive(true);
    }

    public void EnableItemsAdded(List<ModalNewItem> itemsAdded)
    {
        // Clears earlier icons so repeated calls do not stack entries.
        goItemsAdded.Empty();
        goItemsAdded.SetActive(true);
        itemsAdded.ForEach(iAdded =>
        {
            var itemIcon = UIX.Add(UIX.Get().prefabItemIcon, goItemsAdded).GetComponent<ItemIcon>();
            if (iAdded.item != null) itemIcon.SetItem(iAdded.item);
            // A non-empty icon path replaces the image set from the item; the quantity is set in
            // every case.
            if (iAdded.icon != null && iAdded.icon != "") itemIcon.SetImage(UIX.LoadSprite(iAdded.icon));
            itemIcon.SetQty(iAdded.qty);
        });
    }

    public void EnableItem(Item item)
    {        
        goItem.SetActive(true);
        goItem.GetComponent<ItemTooltip>().SetItem(item);
    }

    public void EnableItemShop(Item item, int value)
    {
        // Stores the unit price for UpdateAmount before the slider is set up, then shows the gold
        // icon and the item tooltip.
        eachValue = value;
        EnableResource(GameCurrency.GOLD);
        EnableItem(item);
    }

    public async void FocusText() 
    {
        // Waits briefly so the freshly shown field can be activated, then selects it and simulates
        // a click on it.
        await Task.Delay(50);
        inputTextArea.ActivateInputField();
        EventSystem.current.SetSelectedGameObject(inputTextArea.gameObject);
        inputTextArea.OnPointerClick(new PointerEventData(EventSystem.current));
    }


    public void EnableTextArea(string placeholder = null) 
    {
        goTextArea.SetActive(true);
        txtPlaceholder.text = placeholder;
    }

    public void GetTextAreaValue() {
        // Reads the first input field under the text area; the text must be read before the window
        // is destroyed.
        txtValue = goTextArea.GetComponentInChildren<TMP_InputField>().text.Trim();
    }

    public void EnableCheckbox(string label) 
    {
        goToggle.SetActive(true);
        tgButton.SetLabel(Translator.Translate(label));
    }

    public bool IsChecked() {
        return tgButton.selected.Get();
    }

    public void EnableResource(GameCurrency type, string title = "")
    {
        goResource.SetActive(true);
        imgResource.sprite = UIX.GetCurrencyIcon(type);

        // An empty title hides the title row, though the translated text is still assigned.
        goTitleResource.SetActive(title != "");
        txtTitleResource.text = Translator.Translate(title);
    }

    public void EnableResource(CoreElement element, string title = "")
    {
        EnableResource(element.ToCurrency(), title);
    }

    /// <summary>
    /// The per-unit price is appended only when each is positive and more than one unit can be
    /// chosen; for example, 3 units at 25 gives 75 formatted by ToCurrency plus " (25 $each)", and
    /// the whole string then goes through Translator.
    /// </summary>
    public void SetResourceValue(int value, int each = -1)
    {
        string text = value.ToCurrency();
        if (each > 0 && maxValue > 1) {
            text += $" ({each} $each)";
        }
        txtResource.text = Translator.Translate(text);
    }

    public void EnableNumericSlider(int each, int min, int max, int def, string title = "") 
    {                
        this.eachValue = each;
        this.minValue = min;
        this.maxValue = max;

        // With max at 1 or less, the numeric input and slider stay hidden and only the default
        // amount below is applied.
        if (max > 1)
        {
            goTitleSlider.SetActive(title != "");
            txtTitleSlider.text = Translator.Translate(title);

            goNumeric.SetActive(true);
            // Typed text is parsed, clamped to min..max and pushed back through UpdateAmount;
            // unparseable text parses to 0 and then clamps, so with min 1 it becomes 1.
            inputNumeric.onValueChanged.AddListener((ev) =>
            {
                int.TryParse(inputNumeric.text, out int value);
                value = Mathf.Clamp(value, min, max);
                UpdateAmount(value);
            });

            goSlider.SetActive(true);
            slider.minValue = min;
            slider.maxValue = max;
            txtMinSlider.text = min.ToCurrency();
            txtMaxSlider.text = max.ToCurrency();

            // Slider moves are routed through the text field, so the text listener does the
            // clamping and the cost update.
            slider.onValueChanged.AddListener((ev) =>
            {
                inputNumeric.text = slider.value.ToString();
            });
        }

        // The default is applied whether or not the controls are shown, so GetNumericValue returns
        // it even when max is 1 or less.
        inputNumeric.text = def.ToString();
        slider.value = Mathf.Clamp(def, min, max);
        UpdateAmount(def);
    }

    public async void FocusNumeric() 
    {
        await Task.Delay(50);
        inputNumeric.ActivateInputField();
        EventSystem.current.SetSelectedGameObject(inputNumeric.gameObject);
        inputNumeric.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    public int GetNumericValue() {
        Debug.Log("GetNumericValue()");
        Debug.Log("text = " + inputNumeric?.text);
        // Empty or unparseable text yields 0.
        if (!int.TryParse(inputNumeric.text, out numValue))
        {
            numValue = 0;
        }
        return numValue;
    }

    public void UpdateAmount(int intValue)
    {
        // Sets both controls to the same value and recomputes the cost; for example, 4 units at
        // eachValue 10 shows 40.
        slider.value = intValue;
        inputNumeric.text = intValue.ToString();
        int each = eachValue;
        int resourceValue = intValue * each;
        SetResourceValue(resourceValue, each);
    }

    private void OffsetAmountBy(int value) {
        Debug.Log("OffsetAmountBy() " + value);
        var gotInput = inputNumeric.isActiveAndEnabled;
        var isFocused = inputNumeric.isFocused;
        Debug.Log($"gotinput={gotInput}, isfocused={isFocused}");
        // D-pad steps apply only while the numeric field is visible and not being typed in, so
        // arrow keys used while typing do not also change the amount.
        if (!gotInput || isFocused) return;
        GetNumericValue();
        // For example, value 5 with max 5 and step +1 stays 5; value 1 with min 1 and step -1
        // stays 1.
        int val = Mathf.Clamp(numValue + value, minValue, maxValue);
        UpdateAmount(val);
    }

    public void SetMode(ConfirmMode mode)
    {
        // Only the Ok button sprite changes; other modes keep the prefab sprite.
        if (mode == ConfirmMode.NORMAL) {
            imgBtnOk.sprite = UIX.LoadSprite("UI/Buttons/common_btn_blue");
        }
        if (mode == ConfirmMode.DANGER)
        {
            imgBtnOk.sprite = UIX.LoadSprite("UI/Buttons/common_btn_red");
        }
    }

    public void SetNo(string value, System.Action action = null)
    {
        // Unlike SetOk, the label is used as given, without translation.
        txBtnNo.text = value;
        this.onClickNo = action;
    }

    public void SetAlways(System.Action action)
    {
        onAlways = action;
    }

    public void ToogleOk(bool value)
    {
        btnOk.gameObject.SetActive(value);
    }

    // Is 'buttonClicked' for when this modal has a active input field
    // so that we can pass through keyboard input ex: pressing 1 will not close this window
    public void TriggerOk(bool buttonClicked) {
        if (inputTextArea.isFocused && !buttonClicked) return; // Don't risky Closing the modal unless user clicks button         
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION);
        // Order matters: onAlways reads the inputs, then the Ok callback runs, then onClickNo is
        // cleared so CloseWindow does not also report a cancel.
        this.result = true;
        this.onAlways?.Invoke();
        this.onClickOk?.Invoke();
        this.onClickNo = null;
        this.CloseWindow();
    }

    public void TriggerNo(bool buttonClicked) {
        // Calls that are not button clicks are ignored while the text area is focused or holds
        // typed text; button clicks always pass.
        if (inputTextArea.isFocused || lastValue != "")
        {
            if (!buttonClicked) return; // Don't risky Closing the modal unless user clicks button 
        }

        this.result = false;
        this.onAlways?.Invoke();
        this.onClickNo?.Invoke();
        // Cleared after running so the CloseWindow inside CloseByNoOrEsc does not run it a second
        // time.
        this.onClickNo = null;        
        this.CloseByNoOrEsc();
    }

    public void ToogleNo(bool value)
    {
        btnNo.gameObject.SetActive(value);
    }

    public async Task WaitDone()
    {
        while (!done)
        {
            // Polls every 50 ms until CloseWindow sets done.
            await Task.Delay(TimeSpan.FromMilliseconds(50));
        }
    }

    public async Task<bool> WaitResult()
    {
        await this.WaitDone();
        return result;
    }

    public override void Update()
    {
        base.Update();
        // Both layouts are rebuilt every frame so sections switched on or off resize at once.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectInfo);
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectContent);
    }

}
