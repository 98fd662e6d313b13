using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where a card can be cast and which cells it hits, from the card's data. Cells are x, y with z 0;
/// the grid resolves them to its top cells. The range is range_min to range_max steps from the
/// caster: CELL counts steps along x and y, LINE takes only the cells straight along x or y, SQUARE
/// counts the larger of the two distances. cells_affected: "cell" the target, "star:N" every cell
/// within N steps of it, "line" the cells from the caster through the target to the end of the
/// range, "cleave" the target and its two cells to the sides.
/// </summary>
public static class BattleRange {

	static readonly Vector3Int[] directions = {
		new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0)
	};

	public static List<Vector3Int> GetRange(DefCard core, Vector3Int from) {
		List<Vector3Int> list = new List<Vector3Int>();
		int max = core.range_max;
		for (int dx = -max; dx <= max; dx++) {
			for (int dy = -max; dy <= max; dy++) {
				int ax = Math.Abs(dx);
				int ay = Math.Abs(dy);
				int dist = core.range_style == RangeStyle.SQUARE ? Math.Max(ax, ay) : ax + ay;
				if (dist < core.range_min || dist > max) continue;
				if (core.range_style == RangeStyle.LINE && ax != 0 && ay != 0) continue;
				list.Add(new Vector3Int(from.x + dx, from.y + dy, 0));
			}
		}
		return list;
	}

	public static List<Vector3Int> GetArea(DefCard core, Vector3Int from, Vector3Int target) {
		target.z = 0;
		List<Vector3Int> list = new List<Vector3Int>();
		string[] aoe = (core.cells_affected ?? "cell").Split(':');
		Vector3Int dir = new Vector3Int(Math.Sign(target.x - from.x), Math.Sign(target.y - from.y), 0);
		// Line and cleave need a direction along x or y; elsewhere they hit the target only.
		bool straight = (dir.x == 0) != (dir.y == 0);
		if (aoe[0] == "star") {
			int n = int.Parse(aoe[1]);
			for (int dx = -n; dx <= n; dx++) {
				for (int dy = -n; dy <= n; dy++) {
					if (Math.Abs(dx) + Math.Abs(dy) <= n) list.Add(new Vector3Int(target.x + dx, target.y + dy, 0));
				}
			}
		}
		else if (aoe[0] == "line" && straight) {
			for (int i = 1; i <= core.range_max; i++) {
				list.Add(new Vector3Int(from.x + dir.x * i, from.y + dir.y * i, 0));
			}
		}
		else if (aoe[0] == "cleave" && straight) {
			list.Add(target);
			list.Add(new Vector3Int(target.x - dir.y, target.y + dir.x, 0));
			list.Add(new Vector3Int(target.x + dir.y, target.y - dir.x, 0));
		}
		else {
			list.Add(target);
		}
		return list;
	}

	/// <summary>
	/// The cells a walk of at most steps reaches, each with the cell it is reached from; canStep
	/// tells whether one step from a cell to the next is allowed. The start is not in it.
	/// </summary>
	public static Dictionary<Vector3Int, Vector3Int> GetReach(Vector3Int from, int steps, Func<Vector3Int, Vector3Int, bool> canStep) {
		from.z = 0;
		Dictionary<Vector3Int, Vector3Int> reach = new Dictionary<Vector3Int, Vector3Int>();
		List<Vector3Int> level = new List<Vector3Int> { from };
		for (int i = 0; i < steps; i++) {
			List<Vector3Int> next = new List<Vector3Int>();
			foreach (Vector3Int cell in level) {
				foreach (Vector3Int dir in directions) {
					Vector3Int to = cell + dir;
					if (to == from || reach.ContainsKey(to) || !canStep(cell, to)) continue;
					reach[to] = cell;
					next.Add(to);
				}
			}
			level = next;
		}
		return reach;
	}

	/// <summary>
	/// The walk to a reached cell, without the start.
	/// </summary>
	public static List<Vector3Int> GetPath(Dictionary<Vector3Int, Vector3Int> reach, Vector3Int to) {
		to.z = 0;
		List<Vector3Int> path = new List<Vector3Int>();
		for (Vector3Int cell = to; reach.ContainsKey(cell); cell = reach[cell]) {
			path.Insert(0, cell);
		}
		return path;
	}
}
