/*
 * Serializable summary of whether a resource can be gathered, with the profession name and
 * required level.
 */
using System;

[Serializable]
public class ResourceGatherInfo
{
    public string professionName;
    public int levelRequired;
    public bool canGather;
}
