/*
 * Holds one status effect built from ActionData, looks up its DefCardEffect by id, and parses
 * fx.effect to tell which stat it changes or which element it empowers.
 */
using System;
using UnityEngine;

public class StatusEffect {
	public int duration;
	public int value;
	public string id;
	public string stat;
	public string dsvalue;
	public string effect;

	public DefCardEffect fx;

	public StatusEffect(string id, string stat, int rawvalue) {
		this.id = id;
		this.stat = stat;
	}

	public StatusEffect(ActionData act) {
		id = act.id;
		duration = act.duration;
		value = act.value;
		// Stored unsigned, e.g. -5 becomes "5"; value keeps the sign.
		dsvalue = Math.Abs(act.value).ToString();
		fx = Client.DB.card_effect.Find(x => x.id == act.card_effect_id);
	}

	public bool IsStat(Stat stat) {
		if (fx == null) return false;
		// Example: "stat:atr_str" yields "STR", parsed as a Stat name; another prefix or an
		// unknown name returns false.
		string[] ef = fx.effect.Split(':');
		if (ef[0] == "stat") {
			ef[1] = ef[1].Replace("atr_", "").ToUpper();
			if (Enum.TryParse(ef[1], out Stat s)) return stat == s;
		}
		
		return false;
	}

	public bool IsEmpower(CoreElement element) {
		return fx != null && fx.effect == "element:" + element.ToString().ToLower();
	}
}
