/*
 * Loads the card an item grants, raising any rank below 1 to 1.
 */
using System;

public class ItemCard
{
    public DefItemCard core;
    public Card card;

    public ItemCard(DefItemCard raw)
    {
        core = raw;
        card = new Card().LoadFrom(core.card_id, Math.Max(1, raw.rank));
    }
}
