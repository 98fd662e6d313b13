using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reply to login and register. data is the RawPlayer payload; upgrade is set for a legacy
/// account that has to register again.
/// </summary>
[Serializable]
public class WsPlayerAuthData : WsGenericData
{
    public JToken data;
    public WsPlayerUpgradeData upgrade;
}
