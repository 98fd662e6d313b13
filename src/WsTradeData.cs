using System;
using System.Collections.Generic;

/// <summary>
/// trade holds both sides' state, so a refused change can be rolled back.
/// </summary>
[Serializable]
public class WsTradeData : WsGenericData
{
    public List<TradeState> trade;
}
