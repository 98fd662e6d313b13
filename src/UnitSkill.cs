/// <summary>
/// Ties a card to its skill type and, optionally, an item type. card_id and key both read from
/// card, so card must not be null; e.g. card id 7 at rank 2 gives key "7.2".
/// </summary>
public class UnitSkill {
    public SkillType skill_type;
    public ItemType item_type;
    public Card card;
    public int rank;
    public int card_id {
        get { return card.core.id; }
    }

    public UnitSkill(SkillType sType, ItemType iType, Card card) {
        this.skill_type = sType;
        this.item_type = iType;
        this.card = card;
    }

    public UnitSkill(SkillType sType, Card card) { 
        this.skill_type = sType;
        this.card = card;
    }

    public string key {
        get { return $"{card.core.id}.{card.rank}"; }
    }

}
