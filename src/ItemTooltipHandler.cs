/*
 * Connects a hover target to item tooltips. The Setup overloads store what to display and register
 * ShowTooltip and HideTooltip with the HoverPointer. Each hover creates a fresh ItemTooltip under
 * the top window, feeds it the stored unit, item, owned copy, avatar and recipe, and attaches it
 * to the anchor; leaving destroys it. Placement settings are kept here and copied onto every new
 * tooltip.
 */
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class ItemTooltipHandler : MonoBehaviour
{
    [SerializeField] private HoverPointer pointer;
    [SerializeField] private GameObject anchor;
    [SerializeField] private float offsetX;
    [SerializeField] private float offsetY;


    [SerializeField]
    private FloatingAttachX attachX = FloatingAttachX.DEFAULT;

    [SerializeField]
    private FloatingAttachY attachY = FloatingAttachY.DEFAULT;

    [SerializeField]
    private FloatingGrowX growX = FloatingGrowX.DEFAULT;

    [SerializeField]
    private FloatingGrowY growY = FloatingGrowY.DEFAULT;


    private ItemTooltip tooltip;
    private DefProfessionRecipe profRecipe = null;
    private DefAvatar avatar = null;
    private PlayerUnit pUnit = null;
    private PlayerItem pItem = null;
    private Item item = null;
    /// <summary>
    /// Passed to each tooltip; ITEMICON also enables the left-side fallback when the tooltip
    /// overflows.
    /// </summary>
    private ItemTooltipSource source = ItemTooltipSource.NONE;
    private int? duration = null;



    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    private void Start()
    {
    }

    /// <summary>
    /// Hiding on disable and destroy keeps a tooltip from staying on screen after its target goes
    /// away.
    /// </summary>
    private void OnDisable()
    {
        HideTooltip();
    }

    private void OnDestroy()
    {
        HideTooltip();
    }

    public void Setup(PlayerUnit pUnit, PlayerItem pItem, ItemTooltipSource source)
    {
        this.pUnit = pUnit;
        this.pItem = pItem;
        this.source = source;
        SetupTooltip();
    }

    public void Setup(PlayerUnit pUnit, Item item, ItemTooltipSource source)
    {
        this.pUnit = pUnit;
        this.item = item;
        this.source = source;
        SetupTooltip();
    }

    public void SetupAvatar(DefAvatar avatar, ItemTooltipSource source)
    {
        this.avatar = avatar;
        this.source = source;
        SetupTooltip();
    }

    public void Setup(Item item)
    {
        this.item = item;
        SetupTooltip();
    }
    public void Setup(DefProfessionRecipe profRecipe)
    {
        this.profRecipe = profRecipe;
        // The recipe's item is stored too, because ShowTooltip only creates a tooltip when an
        // item, owned copy or avatar is set.
        this.item = profRecipe.item; // also needs item setup
        SetupTooltip();
    }

    public void Unset()
    {
        pUnit = null;
        pItem = null;
        item = null;
        pointer.SetOffMouseEnter(ShowTooltip);
        pointer.SetOffMouseExit(HideTooltip);
        HideTooltip();
    }

    private void SetupTooltip()
    {
        // Without a pointer, no hover callbacks are registered and no tooltip is ever shown.
        if (pointer == null) return;

        pointer.SetOnMouseEnter(ShowTooltip);
        pointer.SetOnMouseExit(HideTooltip);
    }

    public void SetDuration(int duration)
    {
        this.duration = duration;
    }

    public void SetPlayerItem(PlayerItem pItem)
    {
        this.pItem = pItem;
    }

    public void SetPlayerUnit(PlayerUnit pUnit)
    {
        this.pUnit = pUnit;
    }
    
    public void SetOffset(float x, float y)
    {
        offsetX = x;
        offsetY = y;
    }

    public void SetAttach(FloatingAttachX x, FloatingAttachY y)
    {
        attachX = x;
        attachY = y;
    }

    public void SetGrow(FloatingGrowX x, FloatingGrowY y)
    {
        growX = x;
        growY = y;
    }
    
    private void ShowTooltip()
    {
        // With nothing to display, no tooltip is created.
        if (pItem == null && item == null && avatar == null) return;

        GameObject windowAnchor = UIX.GetTopWindow();
        if (windowAnchor.GetComponent<RightClickMenuController>() != null) return; // ignore "hover" if a right click menu is open
        GameObject obj = UIX.Add("Prefabs/UI/Items/ItemTooltip", true, windowAnchor);
        tooltip = obj.GetComponent<ItemTooltip>();
        TemporaryFloatingPanel temporary = obj.AddComponent<TemporaryFloatingPanel>();

        tooltip.SetAttach(attachX, attachY);
        tooltip.SetGrow(growX, growY);
        tooltip.SetItemTooltipSource(source);
        // The unit is set first so the stat and level lines use it; SetProfRecipe comes after
        // SetItem so its flavor text replaces the item's.
        if (pUnit != null) tooltip.SetPlayerUnit(pUnit);
        if (item != null) tooltip.SetItem(item, duration);
        // When both an item and an owned copy are set, SetPlayerItem rebuilds the tooltip from the
        // copy's item.
        if (pItem != null) tooltip.SetPlayerItem(pItem);
        if (avatar != null) tooltip.SetAvatar(avatar);
        if (profRecipe != null) tooltip.SetProfRecipe(profRecipe);

        GameObject anchorObj = anchor;
        // Without an explicit anchor, the tooltip attaches to this object.
        if (anchorObj == null)
        {
            anchorObj = gameObject;
        }

        tooltip.SetOffset(offsetX, offsetY);
        tooltip.SetOverflow(() => {
            // On overflow, icon tooltips move to the left side with a -7 horizontal offset and
            // re-layout; other sources keep their placement.
            if (source == ItemTooltipSource.ITEMICON)
            {
                tooltip.SetAttach(FloatingAttachX.LEFT, attachY);
                tooltip.SetGrow(FloatingGrowX.LEFT, growY);
                tooltip.SetOffset(-7f, 0);
                tooltip.RequestRefresh();
            }
        }, null);
        tooltip.AttachPosition(anchorObj, windowAnchor);
    }

    public void HideTooltip()
    {
        if (tooltip != null) tooltip.Destroy();
        tooltip = null;
    }
}
