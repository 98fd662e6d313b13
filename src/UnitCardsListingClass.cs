/// <summary>
/// Lists a unit's class skills. Each CLASS skill gets an icon set to the unit's current rank of
/// that card, shown locked and dark while that rank is below 1. Equipped CLASS cards have their
/// rank synced the same way before display. Sorting uses the job's skill order from job_skill,
/// placing cards missing there last, then rank, then card id. For example, orders 2 and 5 put the
/// order-2 card first. Equip uses the class local equip with quantity, and unequip uses the generic
/// local call.
/// </summary>
public class UnitCardsListingClass : UnitCardsListing
{

    // 
    // Control
    //
    public override string GetLogKey()
    {
        return "UnitCardsListingClass";
    }

    public override void SetUnit(PlayerUnit playerUnit)
    {
        skill_type = SkillType.CLASS;
        base.SetUnit(playerUnit);
    }

    internal override void AddAvailableCards()
    {
        foreach(UnitSkill uSkill in uSkills)
        {
            if (uSkill.skill_type == skill_type)
            {
                int rank = uSkill.card.rank = pUnit.GetCardRank(uSkill.card_id);
                CardIcon cardIcon = GetOrCreateNewCardIcon(uSkill.key, uSkill.card);
                cardIcon.SetText("0");
                cardIcon.ToggleLock(rank < 1);
                cardIcon.ToogleDark(rank < 1);
                cardIcons.Add(cardIcon);
            }
        }
    }

    internal override void AddCardsInUse()
    {
        foreach (PlayerUnitCard puCard in pUnit.puCards)
        {
            if (puCard.core.skill_type == skill_type)
            {
                puCard.core.rank = puCard.card.rank = pUnit.GetCardRank(puCard.core.card_id);
                CardIcon cardIcon = GetOrCreateNewCardIcon(puCard.key, puCard.card);
                cardIcon.SetUnitAmount(pUnit);
                cardIcons.Add(cardIcon);
            }
        }
    }

    internal override int CompareCards(Card a, Card b)
    {
        DefJobSkill jobSkillA = Client.DB.job_skill.Find(x => x.job_id == pUnit.job.id && x.card_id == a.core.id);
        DefJobSkill jobSkillB = Client.DB.job_skill.Find(x => x.job_id == pUnit.job.id && x.card_id == b.core.id);
        int orderA = jobSkillA != null ? jobSkillA.order : int.MaxValue;
        int orderB = jobSkillB != null ? jobSkillB.order : int.MaxValue;
        if (orderA != orderB)
        {
            return orderA - orderB;
        }
        if (a.rank != b.rank)
        {
            return a.rank - b.rank;
        }
        return a.core.id - b.core.id;
    }

    internal override WsFallbackData EquipLocal(Card card, int qty)
    {
        return MyPlayer.Get().EquipCardClass(pUnit, card, qty);
    }

    internal override WsFallbackData UnequipLocal(Card card)
    {
        return MyPlayer.Get().UnequipCardGeneric(pUnit, card);
    }
}
