/*
 * Holds battle settings, state flags and a unit list as a serializable class made only of public
 * fields, with an empty constructor.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.UI;

[Serializable]
public class BattleConfig {

	public int current;
    public int place_time;
    public int turn_time;
    public int picksPerPlayer;
    public bool configured;
    public bool unlocked;
    public bool running;
    public float hitBonusFull;
    public float hitBonusHalf;
    public List<PackBattleUnit> units;

	public BattleConfig () {
	}

}
