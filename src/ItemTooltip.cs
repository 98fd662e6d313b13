/*
 * Builds the item tooltip panel. SetItem first clears the panel through EmptyGearSlot. It then
 * fills the frame, title, details, stats, duration, bound state, value, skill rows and recipe rows
 * from the item's core data. SetPlayerItem adds owned-copy data (quantity and bound state) on top
 * of SetItem, while SetAvatar and SetProfRecipe show an avatar or add recipe flavor text.
 * CompareTo swaps the stat rows for per-stat differences against another item. Each content change
 * sets needSizeUpdate, and Update then restarts the ContentSizeFitter once so the panel fits its
 * new content.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.Utilities;

public class ItemTooltip : FloatingPanel
{
    [SerializeField] private Image imgIcon;
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtQty;
    [SerializeField] private ItemTooltipInfo infoDetails;
    [SerializeField] private TextMeshProUGUI txtFlavor;
    [SerializeField] private StatList statList;
    [SerializeField] private StatList comparationList;
    [SerializeField] private ItemTooltipInfo infoExtra;
    [SerializeField] private GameObject goDetailsLevel;
    [SerializeField] private TextMeshProUGUI txtReqLevel;
    [SerializeField] private GameObject goDetails2;
    [SerializeField] private GameObject goBoundType;
    [SerializeField] private TextMeshProUGUI txtBoundType;
    [SerializeField] private GameObject goItemValue;
    [SerializeField] private Image iconValue;
    [SerializeField] private TextMeshProUGUI txtValue;
    [SerializeField] private GameObject goRecipes;
    [SerializeField] private GameObject prefabRecipeRow;
    [SerializeField] private Image imgFrame;
    [SerializeField] private GameObject goDivider1;
    [SerializeField] private GameObject goDivider2;
    [SerializeField] private GameObject goActionButton;

    [SerializeField]
    private ContentSizeFitter ctSizeFitter;
    
    /// <summary>
    /// Unit used to compute gear stats and to check the required level; when it is null, the level
    /// check uses the local player's level.
    /// </summary>
    private PlayerUnit pUnit;
    private PlayerItem pItem;
    private Item item;
    /// <summary>
    /// Remaining duration passed to SetItem; when it is not null, it replaces the item's own
    /// effect_duration in the duration line.
    /// </summary>
    private int? currentDuration = null;
    private Action onClickAction = null;

    /// <summary>
    /// Set by every content change and consumed by Update, which restarts the size fitter once and
    /// then clears the flag.
    /// </summary>
    private bool needSizeUpdate = true;

    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    internal override void Start()
    {
        base.Start();

        if (goActionButton != null)
        {
            // The button always calls ExecOnClick, so SetAction can swap the callback later
            // without adding more listeners.
            goActionButton.GetComponent<Button>().onClick.AddListener(ExecOnClick);
        }
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
    }

    public void SetPlayerUnit(PlayerUnit pUnit)
    {
        this.pUnit = pUnit;
    }

    public void SetPlayerItem(PlayerItem pItem)
    {
        // SetItem resets pItem to null, so the owned copy is stored only after that call, and
        // SetBoundAndValue runs again to pick up the copy's bound flag.
        SetItem(pItem.item);
        this.pItem = pItem;
        SetBoundAndValue();
        Translator.Translate(gameObject);

        int qty = pItem.core.qty;
        // A quantity of zero shows in the negative color; gear other than GCONSUMABLE shows no
        // count at all.
        txtQty.color = (qty == 0) ? UIX.colorNegativeBright : Color.white;
        txtQty.text = (pItem.item.core.category == ItemCategory.GEAR && pItem.item.core.type != ItemType.GCONSUMABLE) ? "" : $"x{qty}";
    }

    public void SetProfRecipe(DefProfessionRecipe profRecipe)
    {
        // Without a locked source, the flavor text written by SetItem is left unchanged.
        if (profRecipe.locked_source == null) return;
        if (profRecipe.locked_source == "") return;

        txtFlavor.text = ("$flavor_recipe_" + profRecipe.locked_source).Translate();
        txtFlavor.color = UIX.colorQuestEnabled;
    }

    public void SetAvatar(DefAvatar avatar)
    {
        // Clears rows and resets colors first; with no gear slot passed, the icon and name are
        // left for the lines below to set.
        EmptyGearSlot(null);

        txtName.text = avatar.name;
        imgFrame.color = txtName.color = UIX.colorRarities[RarityQuality.AVATAR];
        imgIcon.sprite = UIX.LoadSprite("UI/Avatars/Icons/" + avatar.code);

        infoDetails.SetText("Avatar", "O Metamorfo");

        goItemValue.SetActive(false);
        goDetails2.SetActive(false);
        goDivider2.SetActive(false);
    }

    public void SetItem(Item data, int? duration = null)
    {
        // Clearing first keeps rows from a previous item out of the new one, and pItem is dropped
        // because this path has no owned copy.
        EmptyGearSlot(null);

        this.item = data;
        this.pItem = null;
        this.currentDuration = duration;

        SetFrame();
        SetTitle();
        SetDetailsAndFlavor();
        SetStats();
        SetDurationAndRequirements();
        SetBoundAndValue();
        SetSkills();
        SetRecipes();

        Translator.Translate(gameObject);
        needSizeUpdate = true;
    }

    internal void EmptyGearSlot(GearSlotMini gearSlot)
    {
        transform.EmptyClones();

        statList.Empty();
        comparationList.Empty();
        infoExtra.SetEmpty();
        txtQty.text = "";

        txtFlavor.text = "";
        txtValue.text = "";
        txtBoundType.text = "";
        goActionButton.SetActive(false);

        imgFrame.color = Color.white;
        txtName.color = Color.white;

        goDetailsLevel.SetActive(false);

        // With a slot, the empty tooltip shows that slot's default image, default name and item
        // type instead of an item.
        if (gearSlot != null)
        {
            imgIcon.sprite = gearSlot.SlotImage();
            txtName.text = gearSlot.SlotDefault();
            infoDetails.SetText(gearSlot.GetItemType().TranslateKey(), "");
        }
        needSizeUpdate = true;
        Translator.Translate(gameObject);
    }
    
    private void SetFrame()
    {
        item.SetRarityTo(imgFrame);
        item.SetRarityTo(txtName);
    }

    private void SetTitle()
    {
        item.SetIconTo(imgIcon);
        item.SetNameTo(txtName);
    }

    private void SetDetailsAndFlavor()
    {
        // Each category writes its own details line; a category not matched here leaves
        // infoDetails as it was.
        if (item.core.category == ItemCategory.GEAR)
        {
            infoDetails.SetText(item.core.type.TranslateKey() + " (" + item.GetRarity().TranslateKey("item") + ")", item.core.subtype.TranslateKey());
        }

        if (item.core.category == ItemCategory.QUEST)
        {
            string qname = "";
            // An id of 0 means no linked quest, so the quest part stays empty.
            if (item.core.start_quest_id != 0)
            {
                qname = Client.DB.quest.Find(x => x.id == item.core.start_quest_id).name;
            }
            infoDetails.SetText(item.core.type.TranslateKey() + "@" + qname, "");
        }

        if (item.core.category == ItemCategory.MATERIAL)
        {
            infoDetails.SetText(item.core.category.TranslateKey() + " (" + item.GetRarity().TranslateKey("item") + ")", item.core.type.TranslateKey());
        }

        if (item.core.category == ItemCategory.CONSUMABLE)
        {
            // Consumables prefer the subtype label and fall back to the type when the subtype is
            // 0.
            string typeKey = (item.core.subtype != 0) ? item.core.subtype.TranslateKey() : item.core.type.TranslateKey();
            infoDetails.SetText(item.core.category.TranslateKey(), typeKey);
        }

        // A null description becomes an empty string so the elixir text can still be appended.
        string flavor = item.core.description ?? "";
        if (item.core.subtype == ItemSubType.ELIXIR)
        {
            flavor += Translator.Translate("$item_flavor_elixir");
        }
        txtFlavor.text = flavor;
    }

    private void SetBoundAndValue()
    {
        // The key is built from the bound type's enum name. An owned copy that is already bound
        // replaces it, and with no owned copy the null check counts as unbound.
        txtBoundType.text = "$item_boundtype_" + item.core.bound_type.ToString();
        if (pItem?.bound ?? false)
        {
            txtBoundType.text = "$item_bound";
        }
        txtBoundType.color = UIX.colorBound;

        txtValue.text = item.core.sell_value.ToCurrency();
        goItemValue.SetActive(true);
        goDetails2.SetActive(true);
    }

    private void SetDurationAndRequirements()
    {
        int fixedDuration = item.core.effect_duration;// 0 == permanent/not fixed
        // A passed-in duration wins: an item with effect_duration 5 and currentDuration 2 shows 2
        // battles, and a value of 1 drops the plural "s".
        if (currentDuration != null)
        {
            fixedDuration = (int)currentDuration;
        }
        if (fixedDuration > 0)
        {
            string pluralSuffix = (fixedDuration == 1) ? "" : "s";
            infoExtra.SetText("$item_effect_duration:", fixedDuration + " $item_effect_battle" + pluralSuffix);
        }


        int requiredLevel = item.core.required_level;
        // A starting quest's reqlevel overrides the item's required_level, but only when the quest
        // is found.
        if (item.core.start_quest_id != 0)
        {
            DefQuest quest = Client.DB.quest.Find(x => x.id == item.core.start_quest_id);
            if (quest != null)
            {
                requiredLevel = quest.reqlevel;
            }
        }
        // Levels 0 and 1 show no requirement. Otherwise the text turns negative while the player's
        // level is below it, for example level 8 against a requirement of 10.
        if (requiredLevel > 1)
        {
            goDetailsLevel.SetActive(true);
            txtReqLevel.text = $"Level {requiredLevel}";
            int playerLevel = (pUnit != null) ? pUnit.core.level : MyPlayer.Get().GetLevel();
            txtReqLevel.color = (playerLevel >= requiredLevel) ? Color.white : UIX.colorNegativeBright;
        }
    }

    private void SetStats()
    {
        // Colored stat values are requested only when the tooltip comes from an item icon.
        bool enableColors = itemTooltipSource == ItemTooltipSource.ITEMICON;

        // Setup stats associated to this item
        Dictionary<Stat, float> stats = item.GetGearStats(pUnit, enableColors);
        // Walking the Stat enum rather than the dictionary puts rows in enum declaration order,
        // however the stats were stored.
        foreach (Stat stat in System.Enum.GetValues(typeof(Stat)))
        {
            if (stats.TryGetValue(stat, out float value))
            {
                statList.AddStat(stat, value);
            }
        }

        // Setup effects associated to this item
        foreach (var itemEffect in item.effects)
        {
            statList.AddAtr(itemEffect.Key, itemEffect.Value);
        }
    }

    public void CompareTo(Item other)
    {
        if (other == null) return;
        statList.Empty();
        comparationList.Empty();

        Dictionary<Stat, float> mainGear = item.GetGearStats(pUnit);
        Dictionary<Stat, float> otherGear = other.GetGearStats(pUnit, false);

        var keyList = new List<Stat>();
        // Keys from both items are merged in first-seen order, so a stat that only one item has
        // still gets a row.
        foreach (var key in mainGear.Keys) { if (!keyList.Contains(key)) keyList.Add(key); }
        foreach (var key in otherGear.Keys) { if (!keyList.Contains(key)) keyList.Add(key); }

        bool enableColorArrow;
        foreach (var stat in keyList)
        {
            // A missing stat counts as 0: main 10 and other 4 gives +6, and a stat only the other
            // item has, at 5, gives -5.
            if (!mainGear.TryGetValue(stat, out float valMain)) { valMain = 0f; }
            if (!otherGear.TryGetValue(stat, out float valOther)) { valOther = 0f; }
            float difference = valMain - valOther;
            // AGGRO differences are listed without the colored arrow.
            enableColorArrow = stat != Stat.AGGRO;
            comparationList.AddStat(stat, difference, true, enableColorArrow);
        }

        Translator.Translate(gameObject);
        needSizeUpdate = true;
    }

    private void SetSkills()
    {
        // Card rows are inserted right after the second divider; the pre-increment puts the first
        // row at the divider index + 1 and each later row below it.
        int index = goDivider2.transform.GetSiblingIndex();
        item.skills.ForEach(itemCard => {
            GameObject obj = UIX.Add("Prefabs/UI/Items/ItemTooltipCardRow", true, gameObject);
            obj.GetComponent<ItemTooltipCardRow>().SetCard(itemCard);
            obj.transform.SetSiblingIndex(++index);
        });

        // The divider is shown only when at least one card row exists.
        goDivider2.SetActive(item.skills.Count > 0);
    }
    
    private void SetRecipes()
    {
        var recipes = item.core.asMaterial;
        int overflow = 0;
        int amount = recipes.Count;
        int maxToShow = 5;

        if (amount == 0)
        {
            goRecipes.SetActive(false);
            return;
        }
        // Overflow starts above six: six recipes all fit, since an overflow row would take the
        // same space, while eight recipes show five rows plus a row naming the other 3.
        if (amount > maxToShow+1)
        {
            overflow = amount - maxToShow;
            amount = maxToShow;
        }

        goRecipes.SetActive(true);
        goRecipes.transform.EmptyByName("RecipeRow");

        var rect = goRecipes.GetComponent<RectTransform>();
        // Each row adds 45 on top of a base of 45, plus 45 more for the overflow row: five rows
        // with overflow give 45 + 225 + 45 = 315.
        float height = 45 + 45 * amount;
        if (overflow > 0) height += 45;
        rect.sizeDelta = new Vector2(0, height);

        recipes.GetRange(0, amount).ForEach(r => {
            UIX.Add(prefabRecipeRow, goRecipes, true).GetComponent<ItemTooltipRecipeRow>().SetMaterial(r);
        });

        if (overflow > 0)
        {
            UIX.Add(prefabRecipeRow, goRecipes, true).GetComponent<ItemTooltipRecipeRow>().SetText("$item_tooltip_recipes_overflow@" + overflow);
        }
    }

    public void SetAction (string text, string color, Action onClick)
    {
        goActionButton.SetActive(true);
        goActionButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        goActionButton.GetComponent<Image>().sprite = UIX.LoadSprite($"UI/Buttons/common_btn_{color}");
        onClickAction = onClick;
    }

    private void ExecOnClick()
    {
        // Does nothing until SetAction has stored a callback.
        onClickAction?.Invoke();
    }



    public override void Update()
    {
        // Fix when the layout is not updated after changing its content
        base.Update();

        if (needSizeUpdate)
        {
            // Turning the fitter off and on forces it to recalculate; doing this only when flagged
            // avoids repeating it every frame.
            ctSizeFitter.enabled = false;
            ctSizeFitter.enabled = true;
            needSizeUpdate = false;
        }
    }
}
