/*
 * Displays one item slot: sprite, rarity-colored border and inner fill, bound marker, quantity,
 * quest and level labels, glow, and the portrait of the unit that has it equipped. The setters
 * only store state and request a refresh, and OnRefreshRequested then applies all stored state to
 * whichever UI elements are assigned, skipping any that are null. SetPlayerItem builds on SetItem
 * and adds the quantity, equipped unit, quest start marker and bound state from the player's copy,
 * while SetItem alone covers plain item definitions. ReplicateTo sets up another icon from the
 * same data with tooltips turned off.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class ItemIcon : StereoBehaviour
{
    public override string GetLogKey()
    {
        return "ItemIcon";
    }

    [SerializeField]
    Image imgIcon;
    [SerializeField]
    Image imgGlow;
    [SerializeField]
    Image imgBorder;
    [SerializeField]
    Image imgInside;
    [SerializeField]
    Image imgBound;
    [SerializeField]
    Image imgEquipped;
    [SerializeField]
    GameObject overlayEquipped;
    [SerializeField]
    TextMeshProUGUI txtQty;
    [SerializeField]
    TextMeshProUGUI txtSymbol1;
    [SerializeField]
    TextMeshProUGUI txtSymbol2;
    [SerializeField]
    public ItemTooltipHandler tooltipHandler;
    [SerializeField]
    public DragPointer dragPointer;
    [SerializeField]
    public ClickPointer clickPointer;
    [SerializeField]
    public HoverPointer hoverPointer;

    public PlayerUnit pUnit;
    public PlayerItem pItem;
    /// <summary>
    /// SetItem does not clear pItem, so ReplicateTo prefers a player item whenever one has been set
    /// on this icon.
    /// </summary>
    public Item item;

    string dsqty = "";
    string dstext = "";
    Color colorQty = Color.white;
    Color imageColor = Color.white;
    float alpha = 1f;
    float imageAlpha = 1f;
    bool showGearAmount = true;
    bool showEquipped = true;

    bool gear = false;
    bool avatar = false;
    bool canStartQuest = false;
    bool binds = false;
    bool bound = false;
    int qty = 0;
    RarityQuality rarity;
    string glowColor;
    string equipped;
    Sprite imageSprite;

    void Awake()
    {
        RequestRefresh();
    }

    /// <summary>
    /// Gear and avatar icons tint the inner image with their rarity; other icons carry rarity only
    /// on the border.
    /// </summary>
    bool fillinside { get { return gear || avatar; } }

    
    public void SetPlayerItem(PlayerItem pItem, bool showTooltip = true)
    {
        MyPlayer myPlayer = MyPlayer.Get();

        this.pItem = pItem;

        SetItem(pItem.item, showTooltip);
        SetQty(pItem.core.qty);

        // Only equipped pure gear shows a portrait; if no unit is found, null is stored, and the
        // refresh treats null the same as an empty string.
        if (pItem.pureGearEquipped)
        {
            PlayerUnit unit = myPlayer.GetUnitByPlayerItem(pItem);
            SetEquipped(unit?.image);
        }
        else
        {
            SetEquipped("");
        }

        int questId = pItem.item.core.start_quest_id;
        // A start_quest_id of 0 means the item starts no quest; otherwise CheckQuest decides
        // whether the "!" marker is shown.
        SetCanStartQuest(questId != 0 && myPlayer.CheckQuest(questId, "noquest"));

        SetBound(pItem.bound);

        RequestRefresh();
    }

    public void SetNewItem(NewItem newItem, bool showTooltip = true)
    {
        SetItem(newItem.item, showTooltip);
        SetQty(newItem.qty);
    }

    public void SetItem(Item item, bool showTooltip = true)
    {
        this.item = item;

        SetImage(item);
        SetQuestItem(item.isQuestItem);
        SetImageText(item.core.image_text);

        // For gear other than GCONSUMABLE, the required level replaces image_text as the label, so
        // a required_level of 12 shows "12".
        if (item.core.category == ItemCategory.GEAR && item.core.type != ItemType.GCONSUMABLE)
            SetImageText(item.core.required_level.ToString());

        // The bound image is shown when binds or bound is set, so an item that will bind is marked
        // as well as one that already has.
        SetBinds(item.core.bound_type != BoundType.NONE);
        SetGear(item.isGear);
        SetRarity(item.core.rarity);
        ExecRefresh();

        if (!showTooltip)
            return;

        tooltipHandler.Setup(pUnit, pItem, ItemTooltipSource.ITEMICON);
        tooltipHandler.Setup(pUnit, item, ItemTooltipSource.ITEMICON);
    }

    public void SetAvatar(DefAvatar raw)
    {
        // Within this class avatar is only ever set to true, so fillinside stays true for this
        // icon from here on.
        avatar = true;

        // The avatar path is absolute, so relative is false to skip the items folder prefix.
        SetImage("UI/Avatars/Icons/" + raw.code, false);
        SetRarity(RarityQuality.AVATAR);

        tooltipHandler.SetupAvatar(raw, ItemTooltipSource.ITEMICON);
    }

    public void ShowEquipped(bool value)
    {
        showEquipped = value;

        RequestRefresh();
    }

    public void ReplicateTo(GameObject goOther)
    {
        ItemIcon other = goOther.GetComponent<ItemIcon>();

        if (pItem != null)
        {
            other.SetPlayerItem(pItem, false);
            other.SetQty(qty);
        }
        else
        if (item != null)
        {
            other.SetItem(item, false);
            other.SetQty(qty);
        }
    }

    public void SetBinds(bool flag)
    {
        binds = flag;

        RequestRefresh();
    }

    public void SetBound(bool flag)
    {
        bound = flag;

        RequestRefresh();
    }
    
    public void SetImage(string value, bool relative = true)
    {
        // Each new sprite resets color to white and alpha to 1, so tints and fading from earlier
        // calls do not carry over.
        imageSprite = UIX.LoadSprite(relative ? "UI/Icons/Items/" + value : value);
        imageColor = Color.white;
        imageAlpha = 1f;

        RequestRefresh();
    }

    public void SetImage(PlayerItem pItem)
    {
        SetImage(pItem.item);
    }

    public void SetImage(Item item)
    {
        SetImage(item.core.sprite);
    }

    public void SetImage(Sprite value)
    {
        imageSprite = value;
        imageColor = Color.white;
        imageAlpha = 1f;

        RequestRefresh();
    }

    public void SetImageColor(Color color)
    {
        imageColor = color;

        RequestRefresh();
    }

    public void SetImageAlpha(float value)
    {
        imageAlpha = value;

        RequestRefresh();
    }

    public void SetGear(bool flag)
    {
        gear = flag;

        RequestRefresh();
    }

    public void SetGold(int qty)
    {
        // Gold uses a relative path, so it is loaded from the items icon folder.
        SetImage("Objects/Currency/goldcoins_small");
        SetQty(qty);

        RequestRefresh();
    }

    public void SetEmptySlot(ItemSlot itemSlot)
    {
        SetQty(0);
        SetRarity(RarityQuality.COMMON);
        SetBound(false);
        SetImageText("");
        SetBinds(false);
        SetGear(false);

        string src = itemSlot.ToString();
        // Digits and hyphens are stripped for the fallback path, so a slot named like X2 first
        // tries the X2 sprite and then X.
        string dest = System.Text.RegularExpressions.Regex.Replace(itemSlot.ToString(), @"[\d-]", string.Empty);
        Sprite sprite = UIX.LoadSpriteFallback("UI/Icons/GearSlots/" + src, "UI/Icons/GearSlots/" + dest);
        SetImage(sprite);
        // Empty slots show their placeholder sprite at half opacity.
        SetImageAlpha(0.5f);
    }

    public void SetQuestItem(bool flag)
    {
        // Quest items glow in a fixed color; an empty string hides the glow in the refresh.
        SetGlow(flag ? "#FFCB07" : "");

        RequestRefresh();
    }

    public void SetImageText(string value)
    {
        dstext = value;

        RequestRefresh();
    }

    public void SetCanStartQuest(bool flag)
    {
        canStartQuest = flag;

        RequestRefresh();
    }

    public void SetGlow(string hex)
    {
        glowColor = hex;

        RequestRefresh();
    }

    public void SetQty(int qty, Color color)
    {
        colorQty = color;

        SetQty(qty);

        RequestRefresh();
    }

    /// <summary>
    /// Passing false for flagAmount hides the quantity of pure gear, as checked in the refresh.
    /// </summary>
    public void SetQty(int qty, bool flagAmount = true)
    {
        SetQty(qty);
        SetShowGearAmount(flagAmount);

        RequestRefresh();
    }

    public void SetShowGearAmount(bool flag)
    {
        showGearAmount = flag;

        RequestRefresh();
    }

    public void SetQty(int value)
    {
        // A quantity of 0 shows no text at all, while for example 5 shows "5".
        SetQty(value != 0 ? value.ToString() : "");
    }

    public void SetQty(string value)
    {
        dsqty = value;

        RequestRefresh();
    }

    public void SetFaded(bool faded)
    {
        // Fading applies 0.3 alpha to the whole object in the refresh, not only to the sprite.
        alpha = faded ? 0.3f : 1f;

        RequestRefresh();
    }

    public void SetEquipped(string image)
    {
        equipped = image;

        RequestRefresh();
    }

    public void SetRarity(RarityQuality value)
    {
        rarity = value;

        RequestRefresh();
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        if (item != null)
            name = item.core.name;

        // The object name is updated on every refresh, but the visuals are redrawn only when the
        // requested types include 0.
        if (!types.Contains(0))
            return;

        if (imgGlow != null)
        {
            imgGlow.color = UIX.GetColor(glowColor);
            // The glow is hidden for both null and empty color strings.
            imgGlow.SetActive(glowColor != "" && glowColor != null);
        }

        Color colorWithAlpha = imageColor;
        colorWithAlpha.a = imageAlpha;

        if (imgIcon != null)
        {
            bool hasSprite = imageSprite != null;

            if (hasSprite)
            {
                imgIcon.sprite = imageSprite;
            }

            // Without a sprite the icon image is hidden; a previously assigned sprite stays on the
            // Image but is not shown.
            imgIcon.SetActive(hasSprite);
            imgIcon.color = colorWithAlpha;
        }
        if (imgBound != null)
        {
            imgBound.SetActive(bound || binds);
        }
        if (imgBorder != null)
        {
            var color = imgBorder.SetRarity(rarity, false);

            // For non-filled icons the border takes the image alpha, so faded empty slots also get
            // a faded border.
            if (!fillinside)
            {
                color.a = imageAlpha;
                imgBorder.color = color;
            }
        }
        if (imgInside != null)
            imgInside.SetRarity((fillinside && rarity > RarityQuality.COMMON) ? rarity : RarityQuality.COMMON, false);
        if (imgBound != null)
            imgBound.SetRarity(bound ? rarity : RarityQuality.COMMON, false);

        if (txtSymbol1 != null)
        {
            txtSymbol1.text = canStartQuest ? "!" : "";
            txtSymbol1.color = UIX.colorQuestEnabled;
        }
        if (txtSymbol2 != null)
        {
            if (dstext == null)
                dstext = "";
            txtSymbol2.text = dstext;
        }
        if (txtQty != null)
        {
            // When the quantity of pure gear is hidden, txtQty.color is left as it was.
            if (item != null && item.isPureGear && !showGearAmount)
            {
                txtQty.text = "";
            }
            else
            {
                txtQty.text = dsqty;
                txtQty.color = colorQty;
            }
        }

        bool hasEquipped = (equipped != "" && equipped != null);

        if (imgEquipped != null)
        {
            if (showEquipped && hasEquipped)
                imgEquipped.sprite = UIX.LoadSprite("Sprites/" + equipped);
            imgEquipped.SetActive(showEquipped && hasEquipped);
        }
        if (overlayEquipped != null)
        {
            overlayEquipped.SetActive(showEquipped && hasEquipped);
        }

        gameObject.SetAlpha(alpha);
    }
}
