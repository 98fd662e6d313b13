/*
 * Wraps a player's card stack for listing and equipping: the record, the Card loaded for its rank,
 * and per-unit equipped counts. A ResetCount call followed by CountEquipped calls rebuilds the
 * equipped totals, which the availability methods subtract from qty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerCard : TempeableEntry
{
    public DefPlayerCard core;
    public Card card;

    /// <summary>
    /// Maps a unit id to how many copies that unit has equipped. Its values sum to core.equipped
    /// while counts change only through ResetCount and CountEquipped.
    /// </summary>
    private Dictionary<int, int> byUnit = new Dictionary<int, int>();

    public PlayerCard() {}
    public int id => core.id;
    public string name => card?.name;
    public string key => card?.key;

    public override string GetName()
    {
        return this.name;
    }

    public override void SetId(int newid)
    {
        this.core.id = newid;
    }
    public PlayerCard(DefPlayerCard core)
    {
        this.core = core;
        card = new Card().LoadFrom(core.card_id, core.rank);
    }
    public void ResetCount()
    {
        byUnit.Clear();
        core.equipped = 0;
    }
    /// <summary>
    /// value is added, so a negative value removes copies. A unit seen for the first time starts at
    /// 0.
    /// </summary>
    public void CountEquipped(int unit_id, int value)
    {
        if(!byUnit.ContainsKey(unit_id))
        {
            byUnit.Add(unit_id, 0);
        }
        byUnit[unit_id] += value;
        core.equipped += value;
    }
    public int GetAmountAvailable()
    {
        return core.qty - core.equipped;
    }
    /// <summary>
    /// With qty 7 and a rankUpCost of 3 this gives 2; the remainder is dropped.
    /// </summary>
    public int GetAmountToRankUp()
    {
        return Mathf.FloorToInt(core.qty / MyCardsController.rankUpCost);
    }
    public int GetAmountAvailableToRankUp()
    {
        return Mathf.FloorToInt(GetAmountAvailable() / MyCardsController.rankUpCost);
    }
    public int GetTotal()
    {
        return core.qty;
    }
    /// <summary>
    /// Copies equipped on pUnit itself stay available to it. Example: qty 5 with 2 on this unit and
    /// 2 on another gives 3. The result never goes below 0.
    /// </summary>
    public int GetAmountAvailableTo(PlayerUnit pUnit)
    {
        int amountEquippedOnOtherUnits = 0;
        foreach (var kv in byUnit)
        {
            int unit_id = kv.Key;
            int value = kv.Value;
            if (pUnit.core.id != unit_id)
            {
                amountEquippedOnOtherUnits += value;
            }
        }
        return Mathf.Max(0, core.qty - amountEquippedOnOtherUnits);
    }
    /// <summary>
    /// Orders by the wrapped Card's own comparison.
    /// </summary>
    public int CompareTo(PlayerCard other)//Used for TempeableList
    {
        return card.CompareTo(other.card);
    }
}
