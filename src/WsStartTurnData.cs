using System;
using System.Collections.Generic;

/// <summary>
/// A turn start: whose turn it is, the turn order after it with each unit's CT, the seconds the
/// turn lasts, and the hand and consumables, sent only to the unit's owner.
/// </summary>
[Serializable]
public class WsStartTurnData : WsCardListData
{
    public int unit_id;
    public List<CTData> order;
    public int turn_time;
}
