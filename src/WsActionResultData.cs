/*
 * A unit's battle state with its cards, graveyard and voided cards, without the reply status
 * fields.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsActionResultData
{
    public PackBattleUnit unit;
    public List<PackBattleCard> cards;
    public List<PackBattleCard> graveyard;
    public List<PackBattleCard> voided;
}
