/// <summary>
/// Lists a unit's gear cards: every skill returned for GEAR and every equipped GEAR card gets an
/// icon showing the unit's amount. Icons sort by the card's itemOrder, then by card id. For
/// example, itemOrder 1 comes before itemOrder 3, and equal itemOrders put the lower id first.
/// Local equip uses the gear call, which ignores quantity, and unequip uses the generic call.
/// </summary>
public class UnitCardsListingGear : UnitCardsListing
{

    // 
    // Control
    //
    public override string GetLogKey()
    {
        return "UnitCardsListingGear";
    }

    public override void SetUnit(PlayerUnit playerUnit)
    {
        skill_type = SkillType.GEAR;
        base.SetUnit(playerUnit);
    }

    internal override void AddAvailableCards()
    {
        uSkills.ForEach(uSkill => {
            CardIcon cardIcon = GetOrCreateNewCardIcon(uSkill.key, uSkill.card);
            cardIcon.SetUnitAmount(pUnit);
            cardIcons.Add(cardIcon);
        });
    }

    internal override void AddCardsInUse()
    {
        pUnit.puCards.FindAll(puCard => puCard.core.skill_type == skill_type).ForEach(puCard => {
            CardIcon cardIcon = GetOrCreateNewCardIcon(puCard.key, puCard.card);
            cardIcon.SetUnitAmount(pUnit);
            cardIcons.Add(cardIcon);
        });
    }

    internal override int CompareCards(Card a, Card b)
    {
        if(a.core.itemOrder != b.core.itemOrder)
        {
            return a.core.itemOrder - b.core.itemOrder;

        }
        return a.core.id - b.core.id;
    }

    internal override WsFallbackData EquipLocal(Card card, int qty)
    {
        return MyPlayer.Get().EquipCardGear(pUnit, card);
    }

    internal override WsFallbackData UnequipLocal(Card card)
    {
        return MyPlayer.Get().UnequipCardGeneric(pUnit, card);
    }

}
