/*
 * Flattens every floor of the grid into a list of cell strings plus three tile-name dictionaries,
 * then sends them to the world service. FetchMapData resets the shared lists, seeds each
 * dictionary with a placeholder at index 0, and calls MapFloor once per floor-type layer. MapFloor
 * uses one FloorFullData per layer to turn the floor, overlay and props tiles of each occupied
 * cell into dictionary indices. MapMap runs the fetch and uploads the result only when the map id
 * is positive.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GridMapper {

	private GridController gCtrl;

	public List<FloorData> floors = new List<FloorData>();
	public List<string> mapCells = new List<string>();
	public List<Vector3Int> mapCoords = new List<Vector3Int>();

	public List<string> mapDictFloor = new List<string>();
	public List<string> mapDictOvers = new List<string>();
	public List<string> mapDictProps = new List<string>();

	private bool debug;

	public GridMapper() {
		this.gCtrl = GridController.Get();
	}

	public List<Vector3Int> GetCoords() {
		return this.mapCoords;
	}

	public void FetchMapData () {
		this.floors = this.gCtrl.GetFloorsData(true).FindAll(delegate (FloorData f) { return f.type == "floor"; });

		this.mapCells.Clear();
		this.mapCoords.Clear();

		this.mapDictFloor.Clear();
		// The placeholder reserves index 0 for "no tile", so real tile names start at index 1.
		this.mapDictFloor.Add("x"); // Add dummy dictionary item at first position [0]

		this.mapDictOvers.Clear();
		this.mapDictOvers.Add("x"); // Add dummy dictionary item at first position [0]

		this.mapDictProps.Clear();
		this.mapDictProps.Add("x"); // Add dummy dictionary item at first position [0]

		// Each FloorFullData keeps a reference to these same lists, so tile names pile up across
		// floors and indices stay stable between floors.
		this.floors.ForEach(delegate (FloorData f) { this.MapFloor(f.number); });
	}

	public async Task MapMap () {
		this.FetchMapData();
		// The camera background is sent as a "#RRGGBB" hex string.
		var rgbColor = "#" + ColorUtility.ToHtmlStringRGB(Camera.main.backgroundColor);
		if (this.gCtrl.map_id > 0) {
			await WorldService.MapMapping(this.gCtrl.map_id, this.mapDictFloor, this.mapDictOvers, this.mapDictProps, this.mapCells, rgbColor);
		}
	}

	private List<Vector3Int> MapFloor (int z) {
		List<Vector3Int> list = new List<Vector3Int>();

		// A negative floor number adds no cells and leaves the dictionaries unchanged.
		if (z < 0) return list;

		List<FloorData> currFloor = this.gCtrl.GetFloorsData(false).FindAll(delegate (FloorData f) { return f.number == z; });
		FloorData floorLayer = currFloor.Find(delegate (FloorData f) { return f.type == "floor"; });
		FloorData overlayLayer = currFloor.Find(delegate (FloorData f) { return f.type == "overlay"; });
		FloorData propsLayer = currFloor.Find(delegate (FloorData f) { return f.type == "props"; });

		FloorFullData floorData = new FloorFullData(floorLayer, this.mapDictFloor);
		FloorFullData overlayData = new FloorFullData(overlayLayer, this.mapDictOvers);
		FloorFullData propsData = new FloorFullData(propsLayer, this.mapDictProps);

		// Only cells that hold a floor tile are visited, so overlay or props tiles over an empty
		// floor cell are not recorded.
		Tilemap tilemap = floorLayer.tilemap;

		List<string> currList = new List<string>();
		foreach (Vector3Int p in tilemap.cellBounds.allPositionsWithin) {
			if (tilemap.HasTile(p)) {

				// Layers are read at z 0, while the stored coordinate carries the floor number.
				Vector3Int local = new Vector3Int(p.x, p.y, 0);
				Vector3Int coord = new Vector3Int(p.x, p.y, z);

				TileBase floorTile = floorData.get(local);
				TileBase overlayTile = overlayData.get(local);
				TileBase propsTile = propsData.get(local);

				int floorIdx = floorData.getTileIndex(floorTile);
				int overlayIdx = overlayData.getTileIndex(overlayTile);
				int propsIdx = propsData.getTileIndex(propsTile);

				// For example, cell (3,-2) on floor 1 with floor index 2, no overlay and props
				// index 1 gives "(3,-2,1,2,0,1)".
				string jsonItem = "("+ p.x +","+ p.y +","+ z +","+ floorIdx +","+ overlayIdx +","+ propsIdx +")";
				currList.Add(jsonItem);

				this.mapCells.Add(jsonItem);
				this.mapCoords.Add(coord);
				list.Add(coord);

			}
		}

		// Each constructor stored the list it was given, so these assignments hand back the same
		// lists, now extended.
		this.mapDictFloor = floorData.dict;
		this.mapDictOvers = overlayData.dict;
		this.mapDictProps = propsData.dict;

		return list;
	}
}



    /// <summary>
    /// Wraps one layer's tilemap and a shared name dictionary; get must run for a tile before
    /// getTileIndex can return its index.
    /// </summary>
    class FloorFullData {

    	public List<string> cells = new List<string>();
    	public List<string> dict = new List<string>();
    	public Dictionary<TileBase, int> dictIndex = new Dictionary<TileBase, int>();

    	private Tilemap tilemap;
    	
    	public 	  TileBase[] tiles;
    	public BoundsInt bounds;

    	public FloorFullData (FloorData fdata, List<string> preDict) {
    		this.dict = preDict;
    		// For a missing layer, tilemap stays null, so get returns null and the cell's index is
    		// 0.
    		if (fdata == null) return;

    		this.tilemap = fdata.tilemap;
    		
    		bounds = this.tilemap.cellBounds;
    		tiles = this.tilemap.GetTilesBlock(bounds);
    	}

    	public TileBase get (Vector3Int local) {
    		if (this.tilemap == null) return null;
    
		    TileBase tile = this.tilemap.GetTile(local);
		    if (tile != null) {
		    	string name = tile.name;
		    	if (!this.dict.Contains(name)) {
		    		this.dict.Add(name);
		    	}

		    	// Indices are keyed by tile name, so distinct tiles that share a name also share
		    	// an index.
		    	this.dictIndex[tile] = this.dict.IndexOf(name);
		    }
		    return tile;
    	}

    	public int getTileIndex (TileBase tile) {
		    // Returns 0 for null or for tiles that get has not yet registered.
		    return (tile != null && this.dictIndex.ContainsKey(tile)) ? this.dictIndex[tile] : 0;
    	}
    }
