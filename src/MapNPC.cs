/*
 * MonoBehaviour that shows an NPC as a single still sprite on the grid and manages its name label.
 * SetNPC stores the NPC and cuts the sprite from a spritesheet at the two image_pos values. It
 * mirrors the sprite horizontally when image_flip is set, places it on the NPC's map cell and
 * refreshes the label. OnDestroy forwards to the NPC, which clears its sprite reference and
 * spawned flag.
 */
using System;
using UnityEngine;

public class MapNPC : MonoBehaviour {
	[SerializeField] private SpriteRenderer sprBody;
    private NPC npc;

	private void OnDestroy() {
		npc.OnDestroy();
	}


    public void SetNPC(NPC npc) {
		this.npc = npc;
		Spritesheet sheet = new Spritesheet("Sprites/" + npc.core.image_path);
		sprBody.sprite = sheet.GetSprite( npc.core.image_pos[0], npc.core.image_pos[1] );
		sprBody.transform.localScale = new Vector3(npc.core.image_flip ? -1 : 1, 1, 1);
		SpawnAt(npc.core.map_pos);
		Refresh();
    }

	private void SpawnAt(Vector3Int cell) {
		SetByCell(cell, true);
	}

	private void SetByCell(Vector3Int cell, bool fix=false) {
		var mcell = GridController.Get()?.GetMCell(cell);
		if (mcell == null) {
			Debug.LogError("cant set cell. mcell is null");
			return;
		}

		try {
			// The cell's z is replaced by the floor's tile anchor height before conversion, so the
			// world position is taken on that floor.
			cell.z = Mathf.FloorToInt(mcell.floor.tileAnchor.z);
			Vector3 pos = mcell.floor.CellToWorld(cell);
			SetPosition(pos, true);
		} catch (Exception e) {
			Debug.LogError("Failed to set By Cell "+cell.ToString());
			Debug.LogError(e);
			Debug.LogError("mcell "+mcell);
			Debug.LogError("floor "+mcell?.floor);
			Debug.LogError("tileAnchor "+mcell?.floor?.tileAnchor);
		}

	}
	/// <summary>
	/// SetByCell always passes fix as true, so x and y are snapped and z gains 0.3 in RoundPosition
	/// plus the 0.2 below, 0.5 above the floor position in total.
	/// </summary>
	private void SetPosition( Vector3 position, bool fix = false ) {
		if (fix) { position = RoundPosition(position); }
		this.transform.position = position + new Vector3(0f, 0f, 0.2f);
	}

	private Vector3 RoundPosition( Vector3 position ) {
		GridController gridController = GridController.Get();
		position.x = gridController.RoundToNearestPixel( position.x, 256);
		position.y = gridController.RoundToNearestPixel( position.y, 256);
		position.z += 0.3f;
		return position;
	}

	public void Refresh() {
		if (SettingsController.GetSetting(BooleanSetting.SHOW_NPC_NAMES)) {
			WorldSpaceController.AddNPC(gameObject, npc.core.shortname, npc.icontype);
			return;
		}
		WorldSpaceController.RemoveEntry(gameObject, CanvasObjectType.NAME);
	}

	/// <summary>
	/// Every child sprite fades over half a second while the world-space entry for this object is
	/// removed; being async void, callers cannot await it.
	/// </summary>
	public async void Despawn() {
		SpriteRenderer[] spriteRendererList = gameObject.transform.GetComponentsInChildren<SpriteRenderer>();
		float fadeTime = .5f;
		foreach (SpriteRenderer spriteRend in spriteRendererList ) {
			spriteRend.gameObject.FadeFromTo(-1f, 0f, fadeTime);
		}
		await WorldSpaceController.RemoveEntry( gameObject, null, true );
    }
}
