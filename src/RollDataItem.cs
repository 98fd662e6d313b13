/*
 * Serializable holder of a single id, with no behavior.
 */
using System;

[Serializable]
public class RollDataItem
{
    public int id;
}
