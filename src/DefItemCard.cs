using UnityEngine.UI;
using UnityEngine;
using System;

/// <summary>
/// Links an item to a card at a rank, with a min and max card count.
/// </summary>
public class DBItemCard : DBGeneric<DefItemCard> { }
[Serializable()]
public class DefItemCard : DefGeneric
{
    public int id;
    public int item_id;
    public int card_id;
    public int rank;
    public int min_card;
    public int max_card;
}
