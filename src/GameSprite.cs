/*
 * Draws a multi-part character on the tile grid and glides it between cells. SetPet enables one
 * part per non-empty outfit code and hides the rest. State, facing, frame index and flip are
 * change-tracked values, and a change to any of them triggers OnRefreshRequested, which pushes all
 * four to every part. SetByCell places the sprite on the topmost or water cell. MoveTo records a
 * start, an offset and a target cell, then UpdateMovement interpolates along that path each frame
 * and snaps to the target cell on arrival.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GameSprite : StereoBehaviour
{
	[SerializeField]
	private List<GameSpritePart> parts = new List<GameSpritePart>();

	[SerializeField] private SpriteScript script;

	/// <summary>
	/// GetWorldPosition adds this to the cell's z when z is zero or above. zFixInWater is used when
	/// z is negative, which SetByCell produces for water cells by lowering z by one.
	/// </summary>
	float zFixInLand = 1f - 0.15f;

	float zFixInWater = -0.5f;

	private int partsSet;

	private MutableVar<string> _state = new MutableVar<string>("");

	private MutableVar<string> _facing = new MutableVar<string>("FL");

	private MutableVar<int> _index = new MutableVar<int>(-1);

	private MutableVar<bool> _flipx = new MutableVar<bool>(defaultContent: false);

	private MutableVar<MCell> _mcell = new MutableVar<MCell>();

	private MutableVar<MCell> _mtarget = new MutableVar<MCell>();

	private bool zFocus;

	private bool isMoving;

	private float dtMoveBegin;

	private float dtMoveDuration;

	private Vector3 moveStart;

	private Vector3 moveDiff;

	private Vector3 moveDestination;

	/// <summary>
	/// This is in milliseconds, so GetMoveDuration turns 250 into 0.25 seconds per move.
	/// </summary>
	private float baseMoveDelay = 250f;

	public override string GetLogKey()
	{
		return "GameSprite";
	}

	private void Awake()
	{
		Log("Awake()");
		// Only these four values are attached to refresh type 1, so changes to mcell or mtarget
		// never repaint the parts.
		AttachRefreshVar(_state, 1);
		AttachRefreshVar(_facing, 1);
		AttachRefreshVar(_index, 1);
		AttachRefreshVar(_flipx, 1);
	}

	public void SetPet(DefOutfit outfit)
	{
		// Parts are filled from index 0, so partsSet counts the slots in use. If both outfit codes
		// are empty, every part is hidden and OnRefreshRequested does nothing.
		partsSet = 0;
		if (outfit.code != "")
		{
			AddPart(outfit.code, outfit.color);
		}
		if (outfit.code2 != "")
		{
			AddPart(outfit.code2, outfit.color2);
		}
		for (int i = partsSet; i < parts.Count; i++)
		{
			parts[i].gameObject.SetActive(false);
		}
	}

	private void AddPart(string spritePath, string hex)
	{
		SpritePartScript spritePartScript = Resources.Load<SpritePartScript>(spritePath + "_SPS");
		if (spritePartScript == null)
		{
			Debug.LogError("FAILED TO FIND SpritePartScript " + spritePath);
		}
		// Slots are taken by partsSet, so the serialized list needs two entries when both outfit
		// codes are set. A missing script is only logged, and the slot is still enabled.
		parts[partsSet].gameObject.SetActive(true);
		parts[partsSet].SetScript(spritePartScript, UIX.GetColor(hex));
		partsSet++;
		// Type 0 makes each part apply both its sprite and its flip, even if neither changed.
		RequestRefresh(0);
	}

	public void Mirror(SpriteController sprCtrl)
	{
		facing = sprCtrl.facing;
		state = sprCtrl.state;
		flipx = sprCtrl.flipx;
		index = sprCtrl.index;
	}

	public string state
	{
		get
		{
			return _state.Get();
		}
		set
		{
			_state.Set(value);
		}
	}

	public int index
	{
		get
		{
			return _index.Get();
		}
		set
		{
			_index.Set(value);
		}
	}

	public string facing
	{
		get
		{
			return _facing.Get();
		}
		set
		{
			_facing.Set(value);
		}
	}

	public bool flipx
	{
		get
		{
			return _flipx.Get();
		}
		set
		{
			_flipx.Set(value);
		}
	}

	public MCell mcell
	{
		get
		{
			return _mcell.Get();
		}
		set
		{
			_mcell.Set(value);
		}
	}

	public MCell mtarget
	{
		get
		{
			return _mtarget.Get();
		}
		set
		{
			_mtarget.Set(value);
		}
	}

	public void SetByCell(Vector3Int pos, bool applyXY = false)
	{
		Vector3Int targetCell = pos;
		if (script != null && applyXY)
		{
			Vector3Int xyOffset = script.GetXYAdd(facing).To3();
			targetCell += xyOffset;
		}
		GridController gridController = GridController.Get();
		if (gridController == null)
		{
			return;
		}
		mcell = gridController.GetToppestMCell(targetCell);
		mcell = gridController.GetWaterMcellIfNeeded(mcell);
		// The retry passes applyXY as false, so it recurses at most once.
		if (mcell == null & applyXY)
		{
			SetByCell(pos);
			return;
		}
		if (mcell == null)
		{
			return;
		}
		Vector3Int cpos = mcell.cell;
		// Dropping water cells one layer makes their z negative, which selects zFixInWater in
		// GetWorldPosition.
		if (mcell.IsWater())
		{
			cpos.z--;
		}
		Vector3 worldPosition = GetWorldPosition(mcell.floor, cpos);
		SetSpritePosition(worldPosition, fix: true);
		// Snapping cancels any glide in progress.
		isMoving = false;
	}

	public Vector3 GetWorldPosition(Tilemap tmap, Vector3Int cpos)
	{
		Vector3 worldPos = tmap.CellToWorld(cpos);
		// The tilemap's z is replaced by the layer plus a fix. Layer 2 on land gives 2.85, and
		// layer -1 in water gives -1.5.
		worldPos.z = cpos.z;
		if (cpos.z < 0)
		{
			worldPos.z += zFixInWater;
		}
		else
		{
			worldPos.z += zFixInLand;
		}
		if (script != null)
		{
			worldPos += script.GetOffset(facing);
		}
		return worldPos;
	}

	private void SetSpritePosition(Vector3 position, bool fix = false)
	{
		if (fix)
		{
			GridController gridController = GridController.Get();
			position.x = gridController.RoundToNearestPixel(position.x);
			position.y = gridController.RoundToNearestPixel(position.y);
		}
		if (zFocus)
		{
			// While zFocus is set, depth is held at 200 whatever the cell.
			position.z = 200f;
		}
		transform.position = position;
	}

	public string GetFacingTo(Vector3Int other)
	{
		// The cell is a value type, so this comparison is true only when mcell is null.
		if (mcell?.cell == null)
		{
			return "";
		}
		float angle = mcell.cell.AngleTo(other, true);
		if (angle < 0f)
		{
			return "";
		}
		// The angle is split into four 90-degree sectors. For example, 270 gives FR, 180 gives FL,
		// 90 gives BL, and both 30 and 350 give BR.
		if (angle > 225f && angle <= 315f)
		{
			return "FR";
		}
		if (angle > 135f && angle <= 225f)
		{
			return "FL";
		}
		if (angle > 45f && angle <= 135f)
		{
			return "BL";
		}
		if (angle <= 45f || angle > 315f)
		{
			return "BR";
		}
		return "";
	}

	public void SetFacingTo(Vector3Int other)
	{
		string facingTo = GetFacingTo(other);
		// An empty result leaves the current facing in place.
		if (facingTo != "")
		{
			facing = facingTo;
		}
	}

	public void MoveTo(MCell destination)
	{
		if (mcell != null && destination != null)
		{
			// An interrupted move first jumps to its target, so the new move starts from a whole
			// cell.
			if (isMoving)
			{
				isMoving = false;
				mcell = mtarget;
				SetByCell(mcell.cell);
			}
			moveStart = transform.position;
			moveDestination = GetWorldPosition(destination.floor, destination.cell);
			moveDiff = moveDestination - transform.position;
			dtMoveBegin = Time.time;
			dtMoveDuration = GetMoveDuration();
			mtarget = destination;
			isMoving = true;
			SetFacingTo(mtarget.cell);
			// The right-hand facings, FR and BR, are drawn flipped.
			flipx = facing.EndsWith("R");
		}
	}

	public float GetMoveDuration()
	{
		return baseMoveDelay / 1000f;
	}

	private void UpdateMovement()
	{
		if (!isMoving)
		{
			return;
		}
		// For example, 0.1 s into a 0.25 s move gives progress 0.4. The value is clamped at 1, so
		// a late frame never overshoots.
		float progress = Mathf.Min((Time.time - dtMoveBegin) / dtMoveDuration, 1f);
		bool arrived = progress >= 1f;
		Vector3 position = moveStart + moveDiff * progress;
		SetSpritePosition(position, fix: true);
		if (arrived)
		{
			isMoving = false;
			// Ending through SetByCell lands on the target's pixel-rounded position and
			// re-resolves mcell from that cell.
			SetByCell(mtarget.cell);
		}
	}

	protected override void OnRefreshRequested(List<int> types)
	{
		// There is nothing to draw until SetPet has enabled at least one part.
		if (partsSet == 0)
		{
			return;
		}
		if (types.Contains(0) || types.Contains(1))
		{
			parts.ForEach(delegate (GameSpritePart part)
			{
				part.SetFrame(state, facing, index);
				part.SetFlipX(flipx);
			});
		}
	}

	public override void Update()
	{
		base.Update();
		UpdateMovement();
	}
}
