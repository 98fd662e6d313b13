/*
 * Serializable record of a roll winner: action, character name and roll value.
 */
using System;

[Serializable]
public class PackRollWinner
{
    public RollActionType action;
    public string charname;
    public int roll;
}
