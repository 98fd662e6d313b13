/*
 * Serializable amount of a thing tagged with a QuestRewardType, with fields for item, avatar and
 * card ids, a player card record and a rank.
 */
using System;

[Serializable]
public class PlayerThingAmount
{
    public QuestRewardType rtype;
    public DefPlayerCard player_card;
    public int player_item_id;
    public int item_id;
    public int avatar_id;
    public int card_id;
    public int amount;
    public int rank;
}
