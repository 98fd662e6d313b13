/*
 * Scene object for one portal, driven by a DefPortal record. SetData must run before SetMap, which
 * switches to the dungeon sprite when the target map has a dungeon id and then calls Refresh.
 * Refresh shows the sprite, plus a world-space name label when the setting is on, while the portal
 * is working; otherwise it makes the sprite fully transparent and removes the label.
 * UpdatePosition moves the portal onto the topmost cell at its source x and y.
 */
using UnityEngine;

public class Portal : MonoBehaviour {
	[SerializeField] private SpriteRenderer sprRender;
	public DefPortal core;

	private MapController mCtrl;
	private GridType gridType;

	public bool isWorking
	{
		get {
			return this.core.working;
		}
	}

	/// <summary>
	/// The key is the source cell as text, which UpdatePosition may change.
	/// </summary>
	public string GetCellKey()
	{
		return this.core.source_cell.ToString ();
	}

	public void SetData(DefPortal data)
	{
		this.core = data;
	}

	public void SetMap( MapController ctrl, GridType gtype )
	{
		this.mCtrl = ctrl;
		this.gridType = gtype;

		// Is a Dungeon Portal
		var m = Client.DB.map.Find (x => x.id == this.core.target_map);
		if( m != null && m.dungeon_id != 0 )
		{
			this.sprRender.sprite = UIX.LoadSprite ("Tilesets/Props/Portals/dungeon");
		}
		this.Refresh ();
	}

	public void SetWorking(bool flag)
	{
		this.core.working = flag;
		this.Refresh ();
	}

	public void Refresh()
	{
		if( this.core.working )
		{
			this.sprRender.color = Color.white;

			// Label Setting
			if (SettingsController.GetSetting (BooleanSetting.SHOW_PORTAL_NAMES))
			{
				WorldSpaceController.AddPortal (this.gameObject, this.portal_name);
			}
		} else
		{
			this.sprRender.color = new Color (0f, 0f, 0f, 0f);

			WorldSpaceController.RemoveEntry (this.gameObject);
		}
	}

	/// <summary>
	/// Entering a dungeon from a map outside any dungeon shows the dungeon's name; every other case
	/// shows the target map's name.
	/// </summary>
	string portal_name
	{
		get {
			var m = Client.DB.map.Find (x => x.id == this.core.source_map);
			var target = Client.DB.map.Find (x => x.id == this.core.target_map);

			if (m.dungeon_id == 0 && target.dungeon_id != 0) {
				var dun = Client.DB.dungeon.Find (x => x.id == target.dungeon_id);
				return dun.name;
			}

			return target.name;
		}
	}

	public void UpdatePosition()
	{
		var cell = GridController.Get().GetToppestMCell(this.core.source_cell, withoutProps: false);
		if( cell != null )
		{
			// Takes the topmost cell's coordinates, so the stored source cell can change height.
			this.core.source_cell = cell.cell;
			this.transform.position = cell.floor.CellToWorld (cell.cell) + new Vector3 (0, 0, 0.4f);
		} else
		{
			Debug.LogError ("Portal.UpdatePosition() failed");
			Debug.LogError (this.core.source_cell+" is not a valid cell");
		}
	}
}
