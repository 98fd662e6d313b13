/*
 * Holds a floor's type, number and index together with its Tilemap. SetTilemap also caches the
 * TilemapRenderer from the tilemap's GameObject, which is null if there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Tilemaps;


public class FloorData
{
	public string type;
	public int number;
	public int index;

	public Tilemap tilemap;
	public TilemapRenderer renderer;

	public void SetTilemap(Tilemap tmap)
	{
		tilemap = tmap;
		renderer = tmap.gameObject.GetComponent<TilemapRenderer>();
	}
}
