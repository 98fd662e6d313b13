/*
 * Singleton popup that lists the player's cards for one unit. SetPlayerUnit stores the unit and
 * the element it conflicts with, then requests a refresh. The refresh runs only while the popup is
 * visible: it idles every pooled card icon, sorts the player's card list in place, binds each card
 * to the unit and rank, and gives it a reused or new icon. Cards of the conflicting element are
 * locked, darkened and cannot be equipped by left-click, while right-click unequip stays on every
 * card. After an equip or unequip finishes through the units controller's grimoire listing, only
 * that card's amount text is updated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GrimoirePopup : StereoBehaviour, IClosableWindow
{
    [SerializeField] private GameObject goClose;
    [SerializeField] private GameObject goCardsList;
    private List<CardIcon> cardIcons = new List<CardIcon>();

    private PlayerUnit pUnit;
    private CoreElement conflict;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Get returns null before Awake and after
    /// destruction. OnCloseClick and GetOrCreateNewCardIcon depend on it.
    /// </summary>
    private static GrimoirePopup _this;

    public static GrimoirePopup Get()
    {
        return _this;
    }
    private void Awake()
    {
        _this = this;
        goClose.GetComponent<ClickPointer>().SetOnClick(OnCloseClick);
    }
    internal override void OnDestroy()
    {
        _this = null;
        cardIcons.Clear();
    }
    public void SetPlayerUnit(PlayerUnit unit)
    {
        pUnit = unit;
        conflict = pUnit.GetConflictElement();
        RequestRefresh();
    }
    /// <summary>
    /// Lets the units screen push a newly selected unit without opening the popup. A hidden popup
    /// keeps its old unit until ShowPlayerUnit is called.
    /// </summary>
    public void SetPlayerUnitIfActive(PlayerUnit unit)
    {
        if (gameObject.activeSelf)
        {
            SetPlayerUnit(unit);
        }
    }

    public void ShowPlayerUnit(PlayerUnit unit)
    {
        SetPlayerUnit(unit);
        OpenWindow();
    }
    public void OpenWindow()
    {
        Translator.Translate(gameObject);
        gameObject.ForceShowFast();
        UIX.AddWindowStack(this);

        TutorialController.Trigger(TutxTrigger.OPEN_UNITGRIMOIRE);
    }
    public bool CloseWindow()
    {
        gameObject.TryHide();
        return UIX.RemoveWindowStack(this);
    }


    protected override void OnRefreshRequested(List<int> types)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        cardIcons.ForEach(x => { x.poolEntry.SetIdle(); });
        // The list container is emptied only while the pool has no icons yet. This clears any
        // children already in the container before the first icons are added.
        if (cardIcons.Count == 0)
        {
            goCardsList.transform.Empty();
        }
        
        var playerCards = MyPlayer.Get().cards;
        // This sorts MyPlayer's shared card list itself, so other readers of that list see the new
        // order.
        playerCards.Sort((a, b) => { return a.CompareTo(b); });
        foreach (var pCard in playerCards)
        {
            var card = pCard.card;
            card.SetUnit(pUnit, pCard.core.rank);
            SetupPlayerCard(pCard);
        }
    }
    private void SetupPlayerCard(PlayerCard pCard)
    {
        // True when the card is not of the unit's conflicting element, meaning it may be equipped.
        bool isElementValid = pCard.card.IsNotElement(conflict);

        CardIcon cardIcon = GetOrCreateNewCardIcon();
        cardIcon.poolEntry.SetInUse();
        cardIcon.SetCard(pCard.card, SkillType.GRIMORY);
        var textAmount = pCard.card.GetAmountForGrimory();
        cardIcon.SetText(textAmount);
        cardIcon.SetTooltipAttach(FloatingAttachX.CENTER, FloatingAttachY.BOTTOM);
        cardIcon.SetTooltipGrow(FloatingGrowX.BOTH, FloatingGrowY.BOTTOM);
        cardIcon.SetTooltipOffset(0, -10);
        cardIcon.SetupFormulaTooltip();
        cardIcon.ToggleLock(!isElementValid);
        cardIcon.ToogleDark(!isElementValid);
        // Both handlers are cleared first because pooled icons keep the closures from their
        // previous card.
        cardIcon.pointer.UnsetClick();
        cardIcon.pointer.UnsetRightClick();

        if (isElementValid)
        {
            cardIcon.pointer.SetOnClick(() => { OnClickEquipCard(pCard); });
        }
        cardIcon.pointer.SetOnRightClick(() => { OnClickUnequipCard(pCard); });
    }

    private CardIcon GetOrCreateNewCardIcon()
    {
        // Takes the first idle icon. A new one is created only when none is free, so the pool
        // grows to the largest card count seen.
        var cardIcon = cardIcons.Find((x) => { return x.poolEntry.available; });
        if (cardIcon == null)
        {
            cardIcon = UIX.Add("Prefabs/UI/Cards/CardIcon", true, _this.goCardsList).GetComponent<CardIcon>();
            cardIcons.Add(cardIcon);
        }
        return cardIcon;
    }
    public void UpdateAmount(Card card)
    {
        Log("UpdateAmount(" + card.key + ") " + card.name);
        // Matches by card key. If no icon shows this card, the update is logged and skipped.
        var cardIcon = cardIcons.Find((x) => { return x.card.key == card.key; });
        if (cardIcon == null)
        {
            Log("cardIcon not found.");
            return;
        }
        var textAmount = card.GetAmountForGrimory();
        Log("new amount=" + textAmount);
        cardIcon.SetText(textAmount);
    }
    private async void OnClickEquipCard(PlayerCard pCard)
    {
        Debug.Log("OnClickEquipCard(" + pCard.key + ") " + pCard.name);
        await CanvasController.Units().fromGrimoireListing.OnClickEquip(pCard.card, 1);
        UpdateAmount(pCard.card);
    }
    private async void OnClickUnequipCard(PlayerCard pCard)
    {
        Debug.Log("OnClickUnequipCard(" + pCard.key + ") " + pCard.name);
        await CanvasController.Units().fromGrimoireListing.OnClickUnequip(pCard.card);
        UpdateAmount(pCard.card);
    }
    private static void OnCloseClick()
    {
        _this.CloseWindow();
    }
}
