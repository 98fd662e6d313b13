using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

/// <summary>
/// The grid of a map or a battle: a tilemap per layer and floor, and the cells, built from map data
/// in the format GridMapper writes. A map scene builds Resources/Maps/&lt;map_id&gt; in Awake, so the
/// Grid node comes before MapController reads map_id; a battle calls Build with the server's cells.
/// </summary>
public class GridController : MonoBehaviour
{
    public int map_id;
    public GridType grid_type;
    public bool loaded;
    public List<MCell> mcells = new List<MCell>();
    public List<SpriteController> sprCtrls = new List<SpriteController>();
    public MutableVar<MCell> hoveredMcell = new MutableVar<MCell>();
    public static int overshowZmultiplier = 100;
    public float overshowProgress = 0.5f;

    private List<FloorData> floors = new List<FloorData>();
    private Dictionary<Vector3Int, MCell> cells = new Dictionary<Vector3Int, MCell>();
    private Vector2 lastPointer;
    static GridController _this;

    // The layers of every floor: the map's own three, then the ones highlights are drawn on.
    static readonly string[] layerTypes = { "floor", "overlay", "props", "range", "cursor", "cursoraux" };

    /// <summary>
    /// Resources/Maps/&lt;map_id&gt;: what GridMapper uploads with WorldService.MapMapping.
    /// </summary>
    public class MapData : ScriptableObject
    {
        public List<string> dictFloor;
        public List<string> dictOvers;
        public List<string> dictProps;
        public List<string> cells;
        public string rgbColor;
    }

    public static GridController Get()
    {
        return _this;
    }

    private void Awake()
    {
        _this = this;
        lastPointer = Mouse.current.position.ReadValue();
        if (map_id > 0)
        {
            MapData data = Resources.Load<MapData>("Maps/" + map_id);
            Build(data.dictFloor, data.dictOvers, data.dictProps, data.cells, data.rgbColor);
        }
    }

    private void OnDestroy()
    {
        if (_this == this)
        {
            _this = null;
        }
    }

    private void Update()
    {
        // The hovered cell follows the pointer only when it moves, so whoever sets it keeps it.
        Vector2 pointer = Mouse.current.position.ReadValue();
        if (pointer != lastPointer)
        {
            lastPointer = pointer;
            hoveredMcell.Set(GetMCellAtScreen(pointer));
        }
    }

    #region BUILD

    /// <summary>
    /// Tile names are listed per layer with index 0 ("x") for no tile; each cell reads
    /// "(x,y,z,floor,overlay,props)". A cell is walkable when nothing stands above it and no prop
    /// stands on it but a spawn marker.
    /// </summary>
    public void Build(List<string> dictFloor, List<string> dictOvers, List<string> dictProps, List<string> cellList, string rgbColor)
    {
        foreach (string entry in cellList)
        {
            int[] v = Array.ConvertAll(entry.Trim('(', ')').Split(','), int.Parse);
            MCell mcell = new MCell
            {
                cell = new Vector3Int(v[0], v[1], v[2]),
                xf = v[3],
                xo = v[4],
                xp = v[5],
                flags = new List<string>()
            };
            mcell.floor = GetTilemapByZ(mcell.cell.z, "floor") ?? AddFloor(mcell.cell.z);
            mcell.tfloor = PutTile(mcell, "floor", dictFloor, mcell.xf, "Tiles");
            mcell.tover = PutTile(mcell, "overlay", dictOvers, mcell.xo, "Tiles");
            mcell.tprops = PutTile(mcell, "props", dictProps, mcell.xp, "Props");
            cells[mcell.cell] = mcell;
            mcells.Add(mcell);
        }
        foreach (MCell mcell in mcells)
        {
            mcell.toppest = GetToppestMCell(mcell.cell) == mcell;
            mcell.walkable = mcell.toppest && (mcell.tprops == null || mcell.GetSpawnLayer() == "props");
        }
        if (ColorUtility.TryParseHtmlString(rgbColor, out Color color) && Camera.main != null)
        {
            Camera.main.backgroundColor = color;
        }
        loaded = true;
    }

    Tilemap AddFloor(int z)
    {
        foreach (string type in layerTypes)
        {
            GameObject go = new GameObject($"{type} {z}");
            go.transform.SetParent(transform, false);
            Tilemap tilemap = go.AddComponent<Tilemap>();
            go.AddComponent<TilemapRenderer>();
            // Sprites read their floor from the anchor's z.
            tilemap.tileAnchor = new Vector3(0.5f, 0.5f, z);
            FloorData fdata = new FloorData { type = type, number = z, index = floors.Count };
            fdata.SetTilemap(tilemap);
            floors.Add(fdata);
        }
        floors.Sort((a, b) => a.number - b.number);
        return GetTilemapByZ(z, "floor");
    }

    TileBase PutTile(MCell mcell, string type, List<string> dict, int index, string folder)
    {
        if (index <= 0)
        {
            return null;
        }
        Tile tile = GridBuilder.GetTileByName(dict[index], folder);
        GetTilemapByZ(mcell.cell.z, type).SetTile(mcell.local, tile);
        return tile;
    }

    #endregion

    #region CELLS

    /// <summary>
    /// The cell of that floor; where that floor has none, the one a sprite stands on at x, y.
    /// </summary>
    public MCell GetMCell(Vector3Int cell)
    {
        if (cells.TryGetValue(cell, out MCell mcell))
        {
            return mcell;
        }
        return GetMCell(cell.x, cell.y);
    }

    /// <summary>
    /// The cell a sprite stands on at x, y: the top one, or the highest one free of props when
    /// something stands on top (a walk under a bridge). The target of an action is the top one as
    /// it is.
    /// </summary>
    public MCell GetMCell(int x, int y, bool mightDoAction = false)
    {
        Vector3Int cell = new Vector3Int(x, y, 0);
        if (mightDoAction)
        {
            return GetToppestMCell(cell);
        }
        return GetToppestMCell(cell, true) ?? GetToppestMCell(cell);
    }

    /// <summary>
    /// The highest cell at the x, y of cell (its z is not read); withoutProps skips cells with a
    /// prop on them.
    /// </summary>
    public MCell GetToppestMCell(Vector3Int cell, bool withoutProps = false)
    {
        MCell top = null;
        foreach (MCell mcell in mcells)
        {
            if (mcell.cell.x != cell.x || mcell.cell.y != cell.y) continue;
            if (withoutProps && mcell.tprops != null) continue;
            if (top == null || mcell.cell.z > top.cell.z)
            {
                top = mcell;
            }
        }
        return top;
    }

    /// <summary>
    /// Water is one level deep whatever floor it is painted on: a water cell stands for the lowest
    /// water cell of its column.
    /// </summary>
    public MCell GetWaterMcellIfNeeded(MCell mcell)
    {
        if (mcell == null || !mcell.IsWater())
        {
            return mcell;
        }
        return mcells.Find(x => x.cell.x == mcell.cell.x && x.cell.y == mcell.cell.y && x.IsWater() && x.cell.z < mcell.cell.z) ?? mcell;
    }

    public MCell GetRandomWalkableCell()
    {
        List<MCell> list = mcells.FindAll(x => x.walkable);
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A straight walk from a to b, x first, then y; the cells are not checked. The start is
    /// included only when asked.
    /// </summary>
    public List<Vector3Int> GetDirectPathBetween(Vector3Int a, Vector3Int b, bool includeStart)
    {
        List<Vector3Int> path = new List<Vector3Int>();
        if (includeStart)
        {
            path.Add(a);
        }
        Vector3Int now = a;
        while (now.x != b.x || now.y != b.y)
        {
            if (now.x != b.x)
            {
                now.x += Math.Sign(b.x - now.x);
            }
            else
            {
                now.y += Math.Sign(b.y - now.y);
            }
            now.z = GetMCell(now.x, now.y)?.cell.z ?? now.z;
            path.Add(now);
        }
        return path;
    }

    #endregion

    #region FLOORS

    public List<FloorData> GetFloors()
    {
        return floors.FindAll(x => x.type == "floor");
    }

    /// <summary>
    /// The map's layers (floor, overlay, props) of every floor, plus the highlight layers when
    /// asked.
    /// </summary>
    public List<FloorData> GetFloorsData(bool withHighlights = false)
    {
        return floors.FindAll(x => withHighlights || x.type == "floor" || x.type == "overlay" || x.type == "props");
    }

    public Tilemap GetTilemapByZ(int z, string type)
    {
        return floors.Find(x => x.number == z && x.type == type)?.tilemap;
    }

    public Tilemap GetTilemapByCell(Vector3Int cell)
    {
        return GetMCell(cell)?.floor;
    }

    public bool IsRamp(Tilemap tilemap, Vector3Int cell)
    {
        TileBase tile = tilemap.GetTile(new Vector3Int(cell.x, cell.y, 0));
        return tile != null && tile.name.Contains("ramp");
    }

    #endregion

    #region DRAW

    public float RoundToNearestPixel(float value, int ppu = 256)
    {
        return Mathf.Round(value * ppu) / ppu;
    }

    public GameObject AddSprite(string prefabPath)
    {
        return UIX.Add(prefabPath, false, gameObject);
    }

    public void SetColorCells(List<Vector3Int> list, Color color)
    {
        foreach (Vector3Int cell in list)
        {
            MCell mcell = GetMCell(cell);
            if (mcell == null) continue;
            mcell.floor.SetTileFlags(mcell.local, TileFlags.None);
            mcell.floor.SetColor(mcell.local, color);
        }
    }

    public void TintGrid(Color color)
    {
        SetColorCells(mcells.ConvertAll(x => x.cell), color);
    }

    public void ShowFloatingIcon(int cardEffectId, Vector3Int cell, bool expired = false)
    {
        DefCardEffect fx = Client.DB.card_effect.Find(x => x.id == cardEffectId);
        if (fx == null)
        {
            return;
        }
        UIX.ShowBuffText(fx, cell, expired);
    }

    /// <summary>
    /// The fast-travel point of the map, on its overlay: lit once the player activated it.
    /// </summary>
    public void CreateFastTravel()
    {
        DefMap map = MapController.Get().core;
        if (map == null || !map.fast_travel)
        {
            return;
        }
        MCell mcell = GetMCell(map.warp_cell);
        string name = MyPlayer.Get().IsFastTravelActive() ? "fasttravel_on" : "fasttravel_off";
        GetTilemapByZ(mcell.cell.z, "overlay").SetTile(mcell.local, GridBuilder.GetTileByName(name, "Props"));
    }

    #endregion

    #region POINTER

    /// <summary>
    /// Screen position of the cell's centre, as the overlay canvas places things.
    /// </summary>
    public Vector3 CameraPos(Vector3Int cell)
    {
        MCell mcell = GetMCell(cell);
        Vector3 world = mcell.floor.GetCellCenterWorld(mcell.cell);
        Camera cam = Camera.main;
        float pixels = Screen.height / (2 * cam.orthographicSize);
        Vector3 fromCam = world - cam.transform.position;
        return new Vector3(Screen.width / 2f + fromCam.x * pixels, Screen.height / 2f + fromCam.y * pixels, 0);
    }

    /// <summary>
    /// The top cell whose centre is nearest to the screen position, within half a cell.
    /// </summary>
    MCell GetMCellAtScreen(Vector2 pointer)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return null;
        }
        float units = 2 * cam.orthographicSize / Screen.height;
        Vector3 world = cam.transform.position + new Vector3((pointer.x - Screen.width / 2f) * units, (pointer.y - Screen.height / 2f) * units, 0);
        world.z = 0;
        MCell best = null;
        float bestDistance = 0.5f;
        foreach (MCell mcell in mcells)
        {
            if (!mcell.toppest) continue;
            Vector3 center = mcell.floor.GetCellCenterWorld(mcell.cell);
            center.z = 0;
            float distance = Vector3.Distance(center, world);
            if (distance < bestDistance)
            {
                best = mcell;
                bestDistance = distance;
            }
        }
        return best;
    }

    /// <summary>
    /// Calls back on a left click of this frame that is not over the interface. The argument tells
    /// whether shift is held.
    /// </summary>
    public static void OnLeftMouseDown(Action<bool> callback)
    {
        if (!Mouse.current.leftButton.wasPressedThisFrame || IsPointerOverUI())
        {
            return;
        }
        callback(Keyboard.current.shiftKey.isPressed);
    }

    static bool IsPointerOverUI()
    {
        if (EventSystem.current == null)
        {
            return false;
        }
        PointerEventData data = new PointerEventData(EventSystem.current) { position = Mouse.current.position.ReadValue() };
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, results);
        return results.Count > 0;
    }

    #endregion
}
