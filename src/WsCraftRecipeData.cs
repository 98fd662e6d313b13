using System;
using System.Collections.Generic;

/// <summary>
/// removedItems carries the new totals per player_item_id; addedItems carries deltas.
/// </summary>
[Serializable]
public class WsCraftRecipeData : WsGenericData
{
    public List<PlayerThingAmount> removedItems;
    public List<PlayerThingAmount> addedItems;
    public DefPlayerProfession profession;
    public int success;
    public int failure;
}
