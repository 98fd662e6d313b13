/*
 * Serializable movement payloads with source and target cells: unit moves use an int id, monster
 * moves a string id plus aggro cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WsMovement {
    public int id;
    public Vector3Int source;
    public Vector3Int target;
}

[Serializable]
public class WsMovementMonster {
    public string id;
    public Vector3Int source;
    public Vector3Int target;
    public List<Vector3Int> aggro;
}
