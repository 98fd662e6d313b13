/*
 * Per-battle state for one unit: team, ct value, facing, status effects, and its card lists
 * (cards, hand, graveyard, voided).
 */
using System.Collections.Generic;
using UnityEngine.Tilemaps;

public class BattleData {
    public BattleTeam team;
    public int ct;
    public string facing;

    public List<ActionData> statusEffects;

    public List<PackBattleCard> cards;
    public List<PackBattleCard> hand;
    public List<PackBattleCard> graveyard;
    public List<PackBattleCard> voided;

    public bool vanished;
}
