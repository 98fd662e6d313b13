/*
 * Base for a unit's card list of one skill type. SetUnit gathers the unit's skills of that type,
 * rebuilds cardIcons through the AddAvailableCards and AddCardsInUse hooks, then sorts the icons
 * with CompareCards and reorders them as siblings. A left click equips a card and a right click
 * unequips it. The subclass applies the change locally first and the icon is updated; then the
 * server call is made, and FallbackData, handed to WsHelper.AfterSend with a failure message key,
 * reloads player data and rebuilds the list. Subclasses set skill_type before calling
 * base.SetUnit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class UnitCardsListing : StereoBehaviour
{
    [SerializeField] private GameObject goList;

    internal List<UnitSkill> uSkills = new();
    internal List<CardIcon> cardIcons = new List<CardIcon>();
    internal SkillType skill_type;
    private MyUnitsController unitsCtrl;
    internal PlayerUnit pUnit;

    // 
    // Control
    //
    public override string GetLogKey()
    {
        return "UnitCardsListing";
    }

    public virtual void SetUnit(PlayerUnit playerUnit)
    {
        pUnit = playerUnit;

        uSkills = pUnit.GetSkillsByType(skill_type);

        // The units controller is looked up once and cached, and it supplies the icons used by
        // GetOrCreateNewCardIcon.
        if (unitsCtrl == null)
        {
            unitsCtrl = CanvasController.Units();
        }

        // Only the tracking list is emptied here, because icons are fetched by key from the
        // controller.
        cardIcons.Clear();

        AddAvailableCards();
        AddCardsInUse();

        ResortIcons();
    }

    private void ResortIcons()
    {
        // Sorts the list, then moves each icon to the end in sorted order so the on-screen order
        // matches the list.
        cardIcons.Sort(
            (a, b) => {
                return CompareCards(a.card, b.card);
            }
        );

        cardIcons.ForEach(cIcon => {
            cIcon.transform.SetAsLastSibling();
        });
    }

    internal virtual void AddAvailableCards()
    {
    }

    internal virtual void AddCardsInUse()
    {
    }

    internal virtual int CompareCards(Card a, Card b)
    {
        return 0;
    }

    internal CardIcon GetOrCreateNewCardIcon(string key, Card card)
    {
        // The icon is requested by key and parented under goList, and its card and events are set
        // again on every call.
        CardIcon cardIcon = unitsCtrl.GetOrCreateNewCardIcon(key, goList);
        cardIcon.SetCard(card, skill_type);
        SetupCardEvents(cardIcon, card);
        return cardIcon;
    }

    private void SetupCardEvents(CardIcon cardIcon, Card card)
    {
        // Events
        CompletePointer cpointer = cardIcon.pointer;
        cpointer.triggerExitOnClick = false;
        // The returned task is not awaited, so a click starts the equip flow and returns
        // immediately.
        cpointer.SetOnClick(() => {
            OnClickEquip(card);
        }, true);
        cpointer.SetOnRightClick(() => {
            OnClickUnequip(card);
        }, true);
        cpointer.onClickSound = UISoundCode.CARD_ADD;
        cpointer.onRightClickSound = UISoundCode.CARD_REMOVE;

        // Tooltips
        cardIcon.RemoveTooltips();
        cardIcon.SetBeforeTooltip(fCard => {
            // Before a tooltip shows, its card is bound to this unit at the listed card's rank, so
            // the values are computed for that unit.
            fCard.card.SetUnit(pUnit, card.rank);
        });
        cardIcon.SetupBasicTooltip();
        cardIcon.SetTooltipAttach(FloatingAttachX.RIGHT, FloatingAttachY.CENTER);
        cardIcon.SetTooltipGrow(FloatingGrowX.RIGHT, FloatingGrowY.BOTH);
        cardIcon.SetTooltipOffset(12.0f, 0.0f);
        // If the right-side tooltip overflows horizontally, it is re-anchored to the left with a
        // mirrored offset and shown again.
        cardIcon.SetOnOverflowX(() =>
        {
            cardIcon.SetTooltipAttach(FloatingAttachX.LEFT, FloatingAttachY.CENTER);
            cardIcon.SetTooltipGrow(FloatingGrowX.LEFT, FloatingGrowY.BOTH);
            cardIcon.SetTooltipOffset(-12.0f, 0.0f);
            cardIcon.ShowTooltip();
        });
        cardIcon.SetupFormulaTooltip();
    }

    internal void AfterCardAction(Card card)
    {
        // The same key may return an icon already tracked, so it is added to the list only when it
        // is missing.
        CardIcon cIcon = GetOrCreateNewCardIcon(card.key, card);

        if (!cardIcons.Contains(cIcon))
            cardIcons.Add(cIcon);

        string amount = cIcon.card.GetAmountForUnit(pUnit);
        cIcon.SetText(amount);

        // Only the grimoire list marks equipped state and re-sorts after each action.
        if (skill_type == SkillType.GRIMORY)
        {
            int amountEquipped = pUnit.GetCardCount(card.key);
            cIcon.SetInUse(amountEquipped > 0);
            cIcon.ShowUsed();

            ResortIcons();
        }

        // The controller's deck amount is updated after every successful local change.
        unitsCtrl.UpdateDeckAmount();
    }


    protected override void OnRefreshRequested(List<int> types)
    {
    }

    public async Task<bool> OnClickEquip(Card card, int qty = 1)
    {
        Debug.Log($"[UnitCardsListing] OnClickEquip " + card.key);
        Debug.Log($"[UnitCardsListing] OnClickEquip isConsumable {card.isConsumable}");

        // Consumable cards are not equipped from this list.
        if (card.isConsumable) return false;

        // The local change comes first, and a local failure stops the flow before any server call.
        WsFallbackData local = EquipLocal(card, qty);
        Debug.Log($"[UnitCardsListing] OnClickEquip local {local.status} error? {local.error}");
        if(!local.status) return false;

        AfterCardAction(card);

        // Server ids are taken from the local result's card, defaulting to id 0 and rank 1 when it
        // is absent.
        int cardId = local.card?.core?.id ?? 0;
        int rank = local.card?.rank ?? 1;
        Debug.Log($"[UnitCardsListing] OnClickEquip card_id {cardId} rank {rank}");
        WsFallbackData remote = await PlayerService.EquipCard(pUnit.core.id, skill_type, qty, cardId, rank);
        Debug.Log($"[UnitCardsListing] OnClickEquip remote {remote.status} error? {remote.error}");

        // FallbackData is handed over with the $equip_card_failed key, and it applies the server
        // reply and rebuilds this list.
        WsHelper.AfterSend(remote, null, () => {
            FallbackData(remote);
        }, "$equip_card_failed");

        // Equip returns the server status, while unequip below returns true once its local step
        // succeeds.
        return remote.status;
    }

    public async Task<bool> OnClickUnequip(Card card)
    {
        Debug.Log($"[UnitCardsListing] OnClickUnequip " + card.key);
        Debug.Log($"[UnitCardsListing] OnClickUnequip isConsumable {card.isConsumable}");

        if (card.isConsumable) return false;

        WsFallbackData local = UnequipLocal(card);
        Debug.Log($"[UnitCardsListing] OnClickUnequip local {local.status} error? {local.error}");
        if (!local.status) return false;

        AfterCardAction(card);

        int cardId = local.card?.core?.id ?? 0;
        int rank = local.card?.rank ?? 1;
        Debug.Log($"[UnitCardsListing] OnClickUnequip card_id {cardId} rank {rank}");
        WsFallbackData remote = await PlayerService.UnequipCard(pUnit.core.id, skill_type, cardId, rank);
        Debug.Log($"[UnitCardsListing] OnClickUnequip remote {remote.status} error? {remote.error}");

        WsHelper.AfterSend(remote, null, () => {
            FallbackData(remote);
        }, "$unequip_card_failed");

        return true;
    }

    /// <summary>
    /// These default local hooks report success without changing anything, and subclasses supply
    /// the real local change.
    /// </summary>
    internal virtual WsFallbackData EquipLocal(Card card, int qty)
    {
        return new WsFallbackData { status = true };
    }

    internal virtual WsFallbackData UnequipLocal(Card card)
    {
        return new WsFallbackData { status = true };
    }

    public void FallbackData(WsFallbackData result)
    {
        // Applies the reply to the player's data, then rebuilds this list for the same unit.
        MyPlayer.Get().FallbackData(result);
        SetUnit(pUnit);
    }
}
