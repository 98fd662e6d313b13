using System;

/// <summary>
/// A resource node as sent for the map; gatherTime is in milliseconds.
/// </summary>
[Serializable]
public class PackMapResource
{
    public DefMapResource core;
    public DefResource resource;
    public int gatherTime;
    public bool gathered;
}
