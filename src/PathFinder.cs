using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shortest walk on the grid in the four directions, each step allowed by the sprite's own
/// CanMoveFromTo. Paths are short: a target further than maxSteps has no path, and the caller walks
/// toward it plainly.
/// </summary>
public static class PathFinder
{
    const int maxSteps = 7;

    static readonly Vector3Int[] directions = {
        new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0)
    };

    /// <summary>
    /// The cells to step on, without the start: empty when already there, null when there is no
    /// path of at most maxSteps steps.
    /// </summary>
    public static List<Vector3Int> GetPath(SpriteController sprCtrl, Vector3Int target)
    {
        GridController gc = GridController.Get();
        PathFindStep start = new PathFindStep(sprCtrl.cell, target, null);
        // Steps are expanded level by level, nearest to the target first, so the first arrival is
        // a shortest path.
        List<PathFindStep> level = new List<PathFindStep> { start };
        HashSet<Vector3Int> seen = new HashSet<Vector3Int> { start.cell };
        for (int depth = 0; depth <= maxSteps; depth++)
        {
            level.Sort((a, b) => a.distance - b.distance);
            List<PathFindStep> next = new List<PathFindStep>();
            foreach (PathFindStep step in level)
            {
                if (step.distance == 0)
                {
                    return GetCells(step);
                }
                if (depth == maxSteps) continue;
                foreach (Vector3Int dir in directions)
                {
                    MCell mcell = gc.GetMCell(step.cell.x + dir.x, step.cell.y + dir.y);
                    if (mcell == null || seen.Contains(mcell.cell)) continue;
                    if (!sprCtrl.CanMoveFromTo(step.cell, mcell.cell, target)) continue;
                    seen.Add(mcell.cell);
                    PathFindStep around = new PathFindStep(mcell.cell, target, step);
                    step.around.Add(around);
                    next.Add(around);
                }
            }
            level = next;
        }
        return null;
    }

    static List<Vector3Int> GetCells(PathFindStep last)
    {
        List<Vector3Int> path = new List<Vector3Int>();
        for (PathFindStep step = last; step.link != null; step = step.link)
        {
            path.Insert(0, step.cell);
        }
        return path;
    }
}
