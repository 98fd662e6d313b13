using UnityEngine;

/// <summary>
/// Portal definition. working decides whether the portal is shown and labelled.
/// </summary>
public class DefPortal : DefGeneric {
	public string id;
	public int source_map;
	public int target_map;
	public Vector3Int source_cell;
	public Vector3Int target_cell;
	public bool goingback;
	public bool working;
}
