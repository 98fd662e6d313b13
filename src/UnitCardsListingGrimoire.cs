/// <summary>
/// Lists a unit's grimoire cards, showing only equipped GRIMORY cards with the unit's amount and
/// adding no available cards. Icons sort by card id, then rank, so the ranks of one card sit
/// together in ascending order. Equip uses the grimoire local call without quantity. Because
/// skill_type is GRIMORY, the base class also marks in-use state and re-sorts after each action.
/// </summary>
public class UnitCardsListingGrimoire : UnitCardsListing
{

    // 
    // Control
    //
    public override string GetLogKey()
    {
        return "UnitCardsListingGrimoire";
    }

    public override void SetUnit(PlayerUnit playerUnit)
    {
        skill_type = SkillType.GRIMORY;
        base.SetUnit(playerUnit);
    }

    internal override void AddAvailableCards()
    { 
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
       if(a.core.id != b.core.id)
        {
            return a.core.id - b.core.id;
        }
        if(a.rank != b.rank)
        {
            return a.rank - b.rank;
        }
        return 0;
    }

    internal override WsFallbackData EquipLocal(Card card, int qty)
    {
        return MyPlayer.Get().EquipCardGrimoire(pUnit, card);
    }

    internal override WsFallbackData UnequipLocal(Card card)
    {
        return MyPlayer.Get().UnequipCardGeneric(pUnit, card);
    }

}
