/*
 * Describes an item or card the player has just received, for display: the definition, the
 * player's entry, the amount and whether a tooltip shows.
 */
using System;

[Serializable]
public class NewItem
{
    public Item item;
    public PlayerItem pItem;
    public int qty;
    public NewItemType type;
    public bool tooltip = true;
}

[Serializable]
public class NewGold : NewItem
{
    /// <summary>
    /// Builds gold from a fresh Item with an inline definition rather than a database row, and
    /// turns the tooltip off. pItem stays null.
    /// </summary>
    public NewGold(int amount)
    {
        item = new Item();
        type = NewItemType.GOLD;
        tooltip = false;
        item.core = new DefItem() { code = "gold_coins", name_ptbr = "$gold_coins", name_enus = "$gold_coins", image = "Objects/Currency/goldcoins_small" };
        qty = amount;
    }
}

[Serializable]
public class NewCard
{
    public PlayerCard pCard;
    public Card card;
    public int qty;
    public bool tooltip = true;
}
