/*
 * Represents one grid cell with its floor, overlay and prop tiles, and draws range highlights and
 * a cursor onto tilemaps chosen by height. Range highlights pile up in appliedRanges, and every
 * SetRange or UnsetRange picks the top range by enum order and repaints the single range tile. The
 * cursor is drawn on two cursor tilemaps, tinted with the top range color. Showing it over a cell
 * with CARD but no CARD_AROUND also adds a darker CARD_AROUND range. Tilemaps are fetched lazily
 * from GridController by the cell height clamped at zero, then cached in fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class MCell {

	public enum RangeType
	{
		NONE = 0,   // Nothing applied
		TURN,       // Movement Range indicator
		CARD,       // Card Target Range (Secondary to CARD_AROUND)
		CARD_AROUND, // Card Around Target Range
		PLACEMENT   // Can Place a Unit ( Deploy Phase )
	}
	//Dynamic
	public Vector3Int cell;
	public int xf; //xFloor
	public int xo; //xOver
	public int xp; //xProps
	public bool walkable;
	public bool blockview;
	public bool isbase;
	public bool toppest;
	public List<string> flags;

	public TileBase tfloor;
	public TileBase tover;
	public TileBase ttemp;
	public TileBase tprops;
	public TileBase trange;

	public Tilemap floor;
	public Tilemap floorRange;
	public Tilemap floorCursor;
	public Tilemap floorCursorAux;

	/// <summary>
	/// Drops z to 0, giving the position used inside a single height's tilemap.
	/// </summary>
	public Vector3Int local {
		get {
			var point = this.cell;
			return new Vector3Int (point.x, point.y, 0);
		}
	}

	/// <summary>
	/// Overwrites the public fields from the JSON, then sets cell from the "cell" entry through
	/// WsParser, replacing whatever the overwrite left there.
	/// </summary>
	public void CreateFromJson(JToken data)
	{
		JsonUtility.FromJsonOverwrite (data.ToString (), this);
		this.cell = WsParser.GetVector3Int (data["cell"]);
	}

	/// <summary>
	/// Water floors report z -1; e.g. cell (3,4,0) with a water floor gives (3,4,-1). The cell
	/// field itself is unchanged because point is a struct copy.
	/// </summary>
	public Vector3Int GetRealCoords()
	{
		var point = this.cell;

		if (IsWater ()) {
			point.z = -1;
		}

		return point;
	}

	/// <summary>
	/// Height 0 gets its own marker character and positive heights get "+", while negative heights
	/// rely on the minus sign; e.g. (2,5,1) gives "2, 5, +1".
	/// </summary>
	public string GetLabelCoords()
	{
		var p = GetRealCoords ();
		string typecell = "";
		if (p.z == 0) { typecell = "�"; }
		if (p.z > 0) { typecell = "+"; }
		return string.Format ("{0}, {1}, {2}{3}", p.x, p.y, typecell, p.z);
	}
		
	/// <summary>
	/// Detection is a case-sensitive substring test on the floor tile's asset name; a cell with no
	/// floor tile is never water.
	/// </summary>
	public bool IsWater()
	{
		if (this.tfloor == null) {
			return false;
		}
		return this.tfloor.name.Contains ("water");
	}

		public bool IsSwamp()
		{
			if (this.tfloor == null) {
				return false;
			}
			return this.tfloor.name.Contains ("swamp");
		}
	
	/// <summary>
	/// True only for the same x and y with other strictly higher; e.g. (1,1,0) is below (1,1,2) but
	/// not below (1,1,0) or (2,1,2).
	/// </summary>
	public bool IsBelow(MCell other)
	{
		if (this.cell.z >= other.cell.z) return false;

		//Check XY
		return this.cell.x == other.cell.x && this.cell.y == other.cell.y;
	}

	/// <summary>
	/// The props tile wins over the overlay tile; null means neither tile name contains "spawn".
	/// </summary>
	public string GetSpawnLayer()
	{
		if( this.tprops != null && this.tprops.name.Contains( "spawn" ) )
		{
			return "props";
		}

		if( this.tover != null && this.tover.name.Contains( "spawn" ) )
		{
			return "overlay";
		}
		return null;
	}

	/// <summary>
	/// Straight-line distance that includes z, unlike the x/y step count used by PathFindStep.
	/// </summary>
	public float DistanceTo(MCell other)
	{
		return Vector3Int.Distance (this.cell, other.cell);
	}


	public class RangePair
	{
		public RangeType type;
		public Color color;

		public RangePair( RangeType type, Color color )
		{
			this.type = type;
			this.color = color;
		}
	}
	/// <summary>
	/// Holds at most one pair per RangeType, because SetRange updates an existing pair instead of
	/// adding another.
	/// </summary>
	public List<RangePair> appliedRanges = new List<RangePair>();
	/// <summary>
	/// Returned by GetTopRange when nothing is applied, so callers always receive a pair and never
	/// null.
	/// </summary>
	RangePair emptyPair = new RangePair( RangeType.NONE, Color.white );

	public bool IsRangeType( RangeType type )
	{
		return appliedRanges.Exists( p => p.type == type );
	}

	Color DarkColor( Color color )
	{
		// Moves 70% of the way toward black; e.g. pure red (1,0,0) becomes (0.3,0,0).
		return Color.Lerp (color, Color.black, 0.7f);
	}

	/// <summary>
	/// Cells that are not walkable ignore every range, so nothing is ever recorded or drawn on
	/// them.
	/// </summary>
	public void SetRange( RangeType type, Color color )
	{
		if( !walkable )
		{
			return;
		}

		// CARD_AROUND RangeType will appear as a Darker version of the given color
		if( type == RangeType.CARD_AROUND )
		{
			color = DarkColor (color);
		}

		// Already Exists, Update it
		RangePair existingPair = appliedRanges.Find( p => p.type == type );
		if (existingPair != null) {
			existingPair.color = color;
		} else {
			appliedRanges.Add (new RangePair (type, color));
		}

		UpdateRange ();
	}

	public void UnsetRange( RangeType type )
	{
		if( IsRangeType( type ) )
		{
			appliedRanges.RemoveAll( p => p.type == type );
			UpdateRange ();
		}
	}

	public void UnsetRange()
	{
		appliedRanges.Clear ();
		UpdateRange ();
	}

	/// <summary>
	/// Priority follows the enum from the last value to the first, so PLACEMENT beats CARD_AROUND,
	/// which beats CARD, which beats TURN.
	/// </summary>
	RangePair GetTopRange()
	{
		// Cycle foreach backwards
		var rangeTypes = Enum.GetValues( typeof( RangeType ) );
		Array.Reverse( rangeTypes );
		foreach (RangeType type in rangeTypes) {
			RangePair pair = appliedRanges.Find( p => p.type == type );
			if (pair != null) {
				return pair;
			}
		}
		return emptyPair;
	}

	void UpdateRange()
	{
		var pair = GetTopRange();
		if( pair.type == RangeType.NONE )
		{
			GetRangeFloor ().SetTile (this.local, null);
		} else {
			ShowRange (pair.color);
		}
	}

	/// <summary>
	/// Negative heights share the height 0 tilemaps.
	/// </summary>
	int GetRangeZ()
	{
		if( this.cell.z >= 0 ) return this.cell.z;
		else return 0;
	}

	/// <summary>
	/// Cached after the first lookup, so the cell keeps this tilemap even if cell.z changes later.
	/// </summary>
	Tilemap GetRangeFloor() {
		if (this.floorRange == null) {
			this.floorRange = GridController.Get().GetTilemapByZ(GetRangeZ(), "range");
		}
		return this.floorRange;
	}

	void ShowRange( Color color )
	{
		SetRangeTileColor ("range-basic-001", color);
	}

	void SetRangeTileColor( string name, Color color )
	{
		var tile = GridBuilder.GetTileByName (name, "Tiles");

		var floorRange = GetRangeFloor ();
		floorRange.SetTile (this.local, tile);
		floorRange.SetTileFlags (this.local, TileFlags.None); //Only the color, not the tile.
		floorRange.SetColor (this.local, color);
	}

	Tilemap GetCursorFloorAux() {
		var gc = GridController.Get();
		if (this.floorCursorAux == null) {
			this.floorCursorAux = gc.GetTilemapByZ(GetRangeZ(), "cursoraux");
		}
		return this.floorCursorAux;
	}

	Tilemap GetCursorFloor() {
		var gc = GridController.Get();
		if (this.floorCursor == null) {
			this.floorCursor = gc.GetTilemapByZ(GetRangeZ(), "cursor");
		}
		return this.floorCursor;
	}

	void ShowCursor( string name, float opacity=1f ) {
		this.ShowCursor (GetCursorFloor (), name, opacity);
		this.ShowCursor (GetCursorFloorAux (), name, opacity);
	}

	/// <summary>
	/// A missing tilemap is skipped. The cursor takes the top range color with the given alpha, so
	/// a cell with no range gets a white cursor.
	/// </summary>
	void ShowCursor( Tilemap tmap, string name, float opacity=1f ) {
		if( tmap == null )
		{
			return;
		}

		var tile = GridBuilder.GetTileByName (name, "Tiles");
		tmap.SetTile (this.local, tile);
		tmap.SetTileFlags (this.local, TileFlags.None); //Only the color, not the tile.
		var bColor = GetTopRange().color;
		bColor.a = opacity;
		tmap.SetColor (this.local, bColor);
	}

	void HideCursor() {
		this.HideCursor (GetCursorFloor ());
		this.HideCursor (GetCursorFloorAux ());
	}

	void HideCursor(Tilemap tmap) {
		if (tmap != null) {
			tmap.SetTile (this.local, null);
		}
	}

	/// <summary>
	/// The cursor is tinted before CARD_AROUND is added. SetRange then darkens that color, and
	/// because CARD_AROUND outranks CARD, the darker tile becomes the visible range. Passing
	/// checkTypes false skips this step.
	/// </summary>
	public void SetCursor( bool flag, float opacity=1f, bool checkTypes=true )
	{
		if (flag) {
			ShowCursor ("range-cursor-001", opacity);

			if ( checkTypes && IsRangeType( RangeType.CARD ) && !IsRangeType( RangeType.CARD_AROUND ) ) {
				SetRange( RangeType.CARD_AROUND, GetTopRange().color );
			}
		} else {
			HideCursor ();
		}
	}

	public void ClearBattleCursor()
	{
		this.SetCursor (false, 1f, checkTypes: false);
	}
}
