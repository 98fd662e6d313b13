using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reply to an action the client already applied locally. A failed reply carries the server's
/// copies of what the action touched, which FallbackData puts back.
/// </summary>
[Serializable]
public class WsFallbackData : WsGenericData
{
    #region rollback
    public DefPlayerItem pItem;
    public List<DefPlayerItem> items;
    public List<DefPlayerCard> cards;
    public List<DefPlayerCurrency> currencies;
    public PackPlayerUnit unit;
    public List<PackPlayerUnit> units;
    public DBPlayer core;
    public PackMapResource resource;
    #endregion

    #region results
    public Dictionary<int, int> resolvedIds;
    public CoreElement element;
    public int? alpha_tokens;
    public string battle_id;
    public int gold;
    public List<PlayerThingAmount> addedItems;
    public Vector3Int cell;
    #endregion

    #region local
    public PlayerCard pCard;
    public Card card;
    public PlayerUnitCard puCard;
    #endregion

    public WsFallbackData SetError(string value)
    {
        status = false;
        error = value;
        return this;
    }
}
