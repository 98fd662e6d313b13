/*
 * Lets a Tilemap fetch the tile at an MCell's local cell position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public static class Tilemap_Extension {
	public static TileBase GetTile(this Tilemap tmap, MCell mcell)
	{
		return tmap.GetTile(mcell.local);
	}
}
