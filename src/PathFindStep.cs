using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One pathfinding node; link points back to the step it came from.
/// </summary>
public class PathFindStep {
	public Vector3Int cell;
	public Vector3Int target;
	public PathFindStep link;
	public List<PathFindStep> around;
	public int distance;

	public PathFindStep( Vector3Int p1, Vector3Int p2, PathFindStep step )
	{
		this.cell = p1;
		this.target = p2;
		this.link = step;
		this.around = new List<PathFindStep> ();

		var X1 = p1.x;
		var Y1 = p1.y;
		var X2 = p2.x;
		var Y2 = p2.y;

		// Grid (Manhattan) distance to the target, ignoring z: (1,2) to (4,0) gives 3 + 2 = 5.
		this.distance = Math.Abs (X2 - X1) + Math.Abs (Y2 - Y1);
	}
}
