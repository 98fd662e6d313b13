/// <summary>
/// Pairs a player unit with one card entry. Both constructors set pUnit before FetchCard, because
/// FetchCard loads the Card for card_id and rank and then, for CLASS skills only, hands it to the
/// unit's job variant method. The key joins id and rank, e.g. card 12 rank 3 gives "12.3".
/// </summary>
public class PlayerUnitCard {
    public DefPlayerUnitCard core;
    public PlayerUnit pUnit;
    public Card card;

    public PlayerUnitCard(PlayerUnit unit, int card_id, SkillType skill_type, int rank) {
        this.pUnit = unit;
        this.core = new DefPlayerUnitCard() { card_id = card_id, skill_type = skill_type, rank = rank };
        FetchCard();
    }

    public PlayerUnitCard(PlayerUnit unit, DefPlayerUnitCard raw) {
        this.pUnit = unit;
        this.core = raw;
        FetchCard();
    }

    void FetchCard() {
        card = new Card().LoadFrom(core.card_id, core.rank);
        if (core.skill_type == SkillType.CLASS) {
            pUnit.ApplyJobSkillCodeVariant(card, core.card_id);
        }
    }

    public string key {
        get { return $"{core.card_id}.{core.rank}"; }
    }
}
