/*
 * The hand and consumables card lists, which WsStartTurnData extends.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsCardListData
{
    public List<PackBattleCard> hand;
    public List<PackBattleCard> consumables;
}
