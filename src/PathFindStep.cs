/*
 * A path search node holding its cell, the goal, the previous step as link, its neighbors in
 * around, and its x/y step distance to the goal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathFindStep {
	public Vector3Int cell;
	public Vector3Int target;
	public PathFindStep link;
	public List<PathFindStep> around;
	public int distance;

	public PathFindStep( Vector3Int cell, Vector3Int target, PathFindStep previous )
	{
		this.cell = cell;
		this.target = target;
		this.link = previous;
		this.around = new List<PathFindStep> ();

		var X1 = cell.x;
		var Y1 = cell.y;
		var X2 = target.x;
		var Y2 = target.y;

		// z is ignored; e.g. (1,2) to (4,0) gives 3 + 2 = 5.
		this.distance = Math.Abs (X2 - X1) + Math.Abs (Y2 - Y1);
	}
}
