/*
 * A reply that adds only a battle id string to the base fields.
 */
using System;

[Serializable]
public class WsStartBattleData : WsGenericData
{
    public string battle_id;
}
