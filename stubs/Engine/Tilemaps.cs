// Engine stand-in: Tilemap keeps tiles and colours per cell; cells map to world positions on an isometric grid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

// Isometric (z as y) layout, cell size (1, 0.5, 1): z raises a cell by a quarter unit.
public class GridLayout : Behaviour {
    public Vector3 CellToWorld(Vector3Int cell) =>
        transform.position + new Vector3((cell.x - cell.y) * 0.5f, (cell.x + cell.y) * 0.25f + cell.z * 0.25f, 0);

    public Vector3 GetCellCenterWorld(Vector3Int cell) => CellToWorld(cell) + new Vector3(0, 0.25f, 0);
}

}

namespace UnityEngine.Tilemaps {

public enum TileFlags { None = 0, LockColor = 1 }

public class TileBase : ScriptableObject { }

public class Tile : TileBase { }

public class Tilemap : GridLayout {
    readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
    readonly Dictionary<Vector3Int, Color> colors = new Dictionary<Vector3Int, Color>();
    public Vector3 tileAnchor = new Vector3(0.5f, 0.5f, 0);

    public BoundsInt cellBounds {
        get {
            if (tiles.Count == 0) return new BoundsInt();
            var min = new Vector3Int(tiles.Keys.Min(c => c.x), tiles.Keys.Min(c => c.y), tiles.Keys.Min(c => c.z));
            var max = new Vector3Int(tiles.Keys.Max(c => c.x), tiles.Keys.Max(c => c.y), tiles.Keys.Max(c => c.z));
            return new BoundsInt(min, max - min + new Vector3Int(1, 1, 1));
        }
    }

    public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out TileBase t) ? t : null;
    public bool HasTile(Vector3Int position) => tiles.ContainsKey(position);

    public void SetTile(Vector3Int position, TileBase tile) {
        if (tile == null) tiles.Remove(position);
        else tiles[position] = tile;
    }

    // Cells in x, then y, then z order, like the engine.
    public TileBase[] GetTilesBlock(BoundsInt bounds) => bounds.allPositionsWithin.Select(GetTile).ToArray();

    public void SetTileFlags(Vector3Int position, TileFlags flags) { }
    public void SetColor(Vector3Int position, Color color) => colors[position] = color;
}

public class TilemapRenderer : Renderer { }

}
