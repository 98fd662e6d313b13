using System;
using System.Collections.Generic;

/// <summary>
/// One side of a trade. An entry with item_id 0 carries the offered gold.
/// </summary>
[Serializable]
public class TradeState
{
    public int player_id;
    public List<PlayerThingAmount> items;
}
