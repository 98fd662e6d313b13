using System;

/// <summary>
/// A card in battle as the server sends it. Without card, BattleCard loads the card from
/// core.card_id.
/// </summary>
[Serializable]
public class PackBattleCard
{
    public DefBattleCard core;
    public BattleCardChanges changes;
    public PackCard card;

    public PackBattleCard DeepCopy()
    {
        return CloneHelper.DeepCopy(this);
    }
}
