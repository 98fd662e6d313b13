/*
 * Serializable record of a card attached to a player's unit, with its rank and skill type.
 */
using System;

[Serializable]
public class DefPlayerUnitCard
{
    public int id;
    public int player_unit_id;
    public int card_id;
    public int rank;
    public SkillType skill_type;
}
