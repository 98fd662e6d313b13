/*
 * Holds the fields of one action as public data between the JSON markers, plus two flags outside
 * that block, and ToString prints a subset of them.
 */
using UnityEngine;

public class ActionData {
	/* JSON: */
	
	public int card_action_id;
	public string id;
	public string stat;
	public string effect;

	public string type;
	public string fx_sub;
	public int unit_id;
	public int caster_id;
	public int card_effect_id;
	public int team_id;
	public int value;
	public int duration;

	public bool silent;
	public bool crit;

	public int damage;
	public int heal;
	public float prAfter;

	public string atr;

	public bool generic;

	/// <summary>
	/// Nullable, so having no value can be told apart from a zero vector.
	/// </summary>
	public Vector3Int? relocate;

	public Vector3Int? position;
	public Vector3Int? teleport;
	public string facing;
	public int? summoner_id;

	public PackBattleUnit summon;
	/* END JSON */

	public bool active;

	public bool parsed;

	public override string ToString() {
		return $"ActionData(id={id}, unit_id={unit_id}, stat={stat}, type={type}, fx_sub={fx_sub}, card_effect_id={card_effect_id}, damage={damage}, heal={heal}, value={value}, duration={duration})";
	}
}
