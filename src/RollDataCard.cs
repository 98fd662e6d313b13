/*
 * Serializable id and rank, with no behavior of its own.
 */
using System;

[Serializable]
public class RollDataCard
{
    public int id;
    public int rank;
}
