/*
 * Wraps a map monster definition and gives it an on-grid sprite, pointer handling and an optional
 * name label. The constructor records whether any unit in the definition's unit list is elite.
 * CreateSprite then looks up the job in the client database, then builds and spawns the sprite. It
 * must run before SetupHandler and Refresh, which both read sprCtrl. Hovering creates one tooltip
 * on first use and reuses it afterwards, and clicking asks the player to move toward the monster's
 * cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapMonster {
	public DefMapMonster core;
	public DefJob job;

	public SpriteController sprCtrl;
	public List<Vector3Int> aggroArea = new List<Vector3Int>();
	private CanvasGridObjectTooltip tooltip;
	private bool isElite;

	public MapMonster (DefMapMonster raw) {
		core = raw;
		// Elite status is fixed at construction; Refresh turns it into the elite label icon.
		isElite = raw.unit_list.Find( x => x.elite ) != null;
	}

	public virtual void CreateSprite(bool fade) {
		GameObject goSprite = GridController.Get().AddSprite("Prefabs/Characters/BasicUnit");
		sprCtrl = goSprite.GetComponent<SpriteController>();
		job = Client.DB.job.Find( x => x.id == core.job_id );
		sprCtrl.SetupBasicUnit( job.code + "/" + (job.skin ?? "default"));

		List<String> availableShadows = new List<string>{"BR", "BL", "FL", "FR" };
		// Integer Random.Range excludes its upper bound, so the index is 0 to 3.
		int rndIndex = UnityEngine.Random.Range(0, availableShadows.Count);
		sprCtrl.sprShadow.HideBorder();
		sprCtrl.SpawnAt(core.cell, fade, availableShadows[ rndIndex ]);
		SetupHandler();
		Refresh();
	}

	private void SetupHandler() {
		if (sprCtrl.goSprite == null) { return; }

		CanvasSpriteHandler handler = WorldSpaceController.AddHandler(sprCtrl.goSprite);
		if (handler == null) { return; }

		handler.offset = new Vector3(0f, 0.4f, 0f);
		CompletePointer completePointer = handler.pointer;
		completePointer.SetOnMouseEnter( PointerEnter );
		completePointer.SetOnMouseExit( PointerExit );
		completePointer.SetOnClick(() => {
			MyPlayer.Get().SmartMoveTo(sprCtrl.cell);
		});
	}

	private void PointerEnter() {
		if (tooltip == null) {
			tooltip = WorldSpaceController.AddTooltip(sprCtrl.goSprite, this);
			tooltip.offset += new Vector3(0f, 0.4f, 0f);
		}
		tooltip.Show();
	}

	private void PointerExit() {
		if (tooltip == null) {
			return;
		}
		tooltip.Hide();
	}

	public void Refresh() {
		if (SettingsController.GetSetting(BooleanSetting.SHOW_MONSTER_NAMES)) {
			CanvasStringIcon? iconType = null;
			if (isElite) { iconType = CanvasStringIcon.ELITE1; }
			if (core.spawn == null) { return; }

			string s = core.spawn.name;
			// A null or empty spawn name falls back to the job name.
			if (s == null || s == "") {
				s = job?.name;
			}
			WorldSpaceController.AddMonster( sprCtrl.gameObject, s, iconType);
			return;
		}
		WorldSpaceController.RemoveEntry( sprCtrl.gameObject );
	}
}
