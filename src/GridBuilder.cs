using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Tiles by name, as the map data and the grid layers name them. folder is "Tiles" (floors,
/// overlays, highlights) or "Props".
/// </summary>
public static class GridBuilder
{
    public static Tile GetTileByName(string name, string folder)
    {
        return Resources.Load<Tile>(folder + "/" + name);
    }
}
