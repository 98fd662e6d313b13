/*
 * Represents a gatherable resource as a tile in a floor tilemap, plus a separate anchor object
 * that carries pointer handling and a loot tooltip. CreateSprite must follow construction: SetPos
 * resolves the cell, the floor tilemap and the anchor position that every tile, fade and handler
 * call relies on. An ungathered resource gets its full tile and a handler. SetGathered removes the
 * anchor's world-space entry and drops the tooltip reference, so the next hover after SetFull
 * builds a fresh one. StartFade and UpdateAlpha drive a linear alpha fade of the tile, advanced by
 * the caller with elapsed time.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class MapResource {
	public DefMapResource core;
	public DefResource resource;
	public bool gathered;
	public bool gathering;
	public int gatherTime;

	public MCell mcell;
	public Vector3Int local;
	public float dtAlphaDuration = 1.0f;
	public float dtAlpha;
	public float alphaFrom;
	public float alphaTo;

	private Tilemap tilemap;
	private GameObject goAnchor;
	private CanvasGridObjectTooltip tooltip;


	public MapResource(PackMapResource raw) {
		core = raw.core;
		gatherTime = raw.gatherTime;
		resource = raw.resource;
		ApplyFromRaw(raw);
	}

	public void ApplyFromRaw(PackMapResource raw ) {
		gathered = raw.gathered;
	}

	public void CreateSprite() {
		SetPos( core.map_pos );

		if ( gathered ) {
			SetGathered();
			return;
		}

		SetFull();
	}

	public void SetPos( Vector3Int map_pos ) {
		GridController grid = GridController.Get();
		mcell = grid.GetMCell( map_pos );
		string layer = mcell.GetSpawnLayer();
		// The floor is matched by the cell's spawn layer and by its z as the floor number. local
		// is the same cell with z set to 0, the position used for every tile call on that tilemap.
		FloorData fdata = grid.GetFloorsData().Find( x => x.type == layer && x.number == mcell.cell.z);
		local = mcell.cell;
		local.z = 0;
		tilemap = fdata.tilemap;

		// The anchor is created once and reused when SetPos runs again.
		if (goAnchor == null) {
			goAnchor = new GameObject(string.Format("ResourceAnchor_{0}", core.id));
			GameObject goGrid = GameObject.Find("Grid");
			if (goGrid != null) {
				goAnchor.transform.SetParent(goGrid.transform);
			}
		}
		goAnchor.transform.position = tilemap.GetCellCenterWorld( local );
	}

	private void SetupHandler() {
		var handler = WorldSpaceController.AddHandler(goAnchor);
		if (handler == null) { return; }

		handler.offset = new Vector3(0f, 0.3f, 0f);
		var completePointer = handler.pointer;
		completePointer.SetOnMouseEnter( PointerEnter );
		completePointer.SetOnMouseExit( PointerExit );
		completePointer.SetOnClick(() => {
			MyPlayer.Get().SmartMoveTo(mcell.cell);
		});
	}

	private void PointerEnter() {
		if (gathered) { return; }
		// No tooltip appears unless the player can interact. When gather info exists, a translated
		// profession and level requirement is shown alongside the loot list.
		if (!MyPlayer.Get().CanInteractWith(this)) { return; }
		var gatherInfo = MyPlayer.Get().GetResourceGatherInfo(resource.id);
		string text = null;
		if (gatherInfo != null) {
			text = Translator.Translate($"$profession_level_required@{gatherInfo.professionName}@{gatherInfo.levelRequired}");
		}
		if (tooltip == null) {
			tooltip = WorldSpaceController.AddTooltip(goAnchor, resource.loot, text);
			tooltip.offset += new Vector3(0, 0.1f, 0);
		}
		else tooltip.SetResourceLootList(resource.loot, text);

		tooltip.Show();
	}

	private void PointerExit() {
		if (tooltip == null) {
			return;
		}
		tooltip.Hide();
	}

	public void SetFull() {
		// The full-state tile is looked up by the resource's tile_full name in the Props set.
		Tile tile = GridBuilder.GetTileByName(this.resource.tile_full, "Props");

		tilemap.SetTile( local, tile );
		gathered = false;
		gathering = false;
		SetupHandler();
	}

	public void SetGathered() {
		gathered = true;
		tooltip = null;

		WorldSpaceController.RemoveEntry( goAnchor );
	}

	public void StartFade( float from, float to ) {
		alphaFrom = from;
		alphaTo = to;
		dtAlpha = 0f;
		// Clearing the tile flags lets the tilemap accept the per-tile colour that SetAlpha
		// writes.
		tilemap.SetTileFlags( local, TileFlags.None );
		SetAlpha( alphaFrom );
	}

	public bool UpdateAlpha( float deltaTime ) {
		dtAlpha += deltaTime;
		// Example: with duration 1.0 fading from 0 to 1, after 0.25 seconds in total perc is 0.25
		// and alpha is 0.25. It returns true once perc reaches 1.
		float perc = dtAlpha / this.dtAlphaDuration;
		float distance = alphaTo - alphaFrom;
		SetAlpha( alphaFrom + (distance * perc) );
		return perc >= 1f;
	}

	private void SetAlpha( float alpha ) {
		tilemap.SetColor( local, new Color( 1, 1, 1, alpha ) );
	}

    public void SetGathering(bool flag) {
        this.gathering = flag;
    }

    public bool IsAt(int x, int y) {
		return mcell.cell.x == x && mcell.cell.y == y;
    }
}
