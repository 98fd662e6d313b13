using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a card did (or a discard or a turn end, with no card): the caster, the card and the cell it
/// was cast on, each effect's outcome on a unit, and the units' state afterwards.
/// </summary>
[Serializable]
public class WsBattleActionData
{
    public int caster_id;
    public int card_id;
    public Vector3Int cell;
    public List<ActionData> actions;
    public List<WsActionResultData> results;
}
