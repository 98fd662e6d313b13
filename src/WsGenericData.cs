using System;

/// <summary>
/// Base of every reply. error is a $key term; silent failures are not alerted by WsHelper.
/// </summary>
[Serializable]
public class WsGenericData
{
    public bool status;
    public string error;
    public int ivalue;
    public bool silent;
}
