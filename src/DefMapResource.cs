/*
 * Serializable map resource entry: an id and a map position.
 */
using System;
using UnityEngine;

[Serializable]
public class DefMapResource
{
    public int id;
    public Vector3Int map_pos;
}
