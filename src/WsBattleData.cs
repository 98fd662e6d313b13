using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle the player is in, as it stands: its config, the player's team, the battle map in the
/// format GridMapper writes, the cells where the player may place units, the units on the field
/// with their cells, and the turn if the battle is running.
/// </summary>
[Serializable]
public class WsBattleData : WsGenericData
{
    public string battle_id;
    public BattleConfig config;
    public int team_id;
    public List<string> dictFloor;
    public List<string> dictOvers;
    public List<string> dictProps;
    public List<string> cells;
    public string rgbColor;
    public List<Vector3Int> placement;
    public List<PackBattleUnit> units;
    public Dictionary<int, Vector3Int> positions;
    public WsStartTurnData turn;
}
