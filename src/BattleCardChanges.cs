/*
 * Holds a card's battle modifiers, two flags and a confusion cost, marked serializable.
 */
using System;

[Serializable]
public class BattleCardChanges
{
    public bool freeAction;
    public bool halfCost;
    public int confusionCost;
}
