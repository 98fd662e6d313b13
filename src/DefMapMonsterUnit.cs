using System;

/// <summary>
/// One unit of a map monster group; a null name falls back to the job name.
/// </summary>
[Serializable]
public class DefMapMonsterUnit
{
    public int job_id;
    public bool elite;
    public string name;
    public int level;
}
