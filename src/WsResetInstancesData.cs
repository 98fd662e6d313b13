using System;
using System.Collections.Generic;

/// <summary>
/// warnings may be set on success too.
/// </summary>
[Serializable]
public class WsResetInstancesData : WsGenericData
{
    public List<InstanceProgress> instances;
    public List<string> warnings;
}
