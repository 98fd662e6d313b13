/*
 * Places a UI panel beside a reference object and keeps it inside the screen, and records shown
 * panels in a static list. AttachPosition stores the reference, sets the pivot from the grow
 * direction, computes an anchor from the reference's canvas corners, parks the panel off screen
 * and shows it. Every Update then adds the offsets, clamps centred panels and handles edge
 * overflow. On overflow it either calls the matching callback and freezes, or mirrors the side,
 * grow direction and offset and reattaches. When working is false, Show, Hide, AttachPosition and
 * the fades do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FloatingPanel : StereoBehaviour
{

	/// <summary>
	/// Shared by all instances: Show adds non-forced panels, while Hide and Destroy remove them.
	/// ClearPanels empties the list without destroying anything.
	/// </summary>
	static List<FloatingPanel> activePanels = new List<FloatingPanel>();

	float aniDuration = 0.2f;

	public bool working = true;

	GameObject source;

	internal ItemTooltipSource itemTooltipSource = ItemTooltipSource.NONE;

	public bool sideLocked = false;

	Vector3 posOut, posIn;

	FloatingType type;
	FloatingAttachX attachX;
	FloatingAttachY attachY;
	FloatingGrowX growX;
	FloatingGrowY growY;

	float offsetX;
	float offsetY;

	Action onOverflowX;
	Action onOverflowY;

	/// <summary>
	/// Set when an overflow callback fires; it stops Update from repositioning until the next Show
	/// clears it.
	/// </summary>
	bool overflowing;

	internal virtual void Start()
	{
		// Default slide positions put the out position 30 units left of the in position. LockSide
		// skips this so values set earlier are kept.
		if (!this.sideLocked)
		{
			SetSideOut(-30, 0);
			SetSideIn(0, 0);
		}
	}

	public static void ClearPanels()
	{
		activePanels.Clear();
	}

	public static void RemoveAll()
	{
		// Loops over a copy because each Destroy removes that panel from activePanels.
		foreach (var p in activePanels.ToList())
		{
			p.Destroy();
		}
		ClearPanels();
	}


	public void SetSource(GameObject go)
	{
		this.source = go;
	}

	public bool IsSource(GameObject go)
	{
		return this.source == go;
	}

	public void Show(bool forced = false)
	{
		if (!this.working)
		{
			return;
		}
		if (forced)
		{
			this.gameObject.ForceShowNow();
		}else{
			this.gameObject.ForceShowFast();
		}
		Translator.Translate(this.gameObject);
		// Forced shows are never registered, so RemoveAll does not reach those panels.
		if (!forced)
		{
			if (!activePanels.Contains(this))
			{
				activePanels.Add(this);
			}
		}
		overflowing = false;
	}

	public void Hide()
	{
		if (!this.working)
		{
			return;
		}
		// Errors while stopping the fade or clearing alpha are swallowed so the panel is still
		// unregistered.
		try
		{
			UIX.StopFading(this.gameObject);
			this.gameObject.SetAlpha(0);
		}
		catch (Exception)
		{}
		if (activePanels.Contains(this))
		{
			activePanels.Remove(this);
		}
	}

	public void Destroy()
	{
		Hide();
		try
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
		catch (Exception)
		{}
		if (activePanels.Contains(this))
		{
			activePanels.Remove(this);
		}
	}


	public void SetType(FloatingType type)
	{
		this.type = type;
		// Only PANEL_BUTTON has a preset: anchored at the reference's left and bottom and growing
		// right. Other types keep their current attach and grow settings.
		if (type == FloatingType.PANEL_BUTTON)
		{
			attachX = FloatingAttachX.LEFT;
			attachY = FloatingAttachY.BOTTOM;
			growX = FloatingGrowX.RIGHT;
			growY = FloatingGrowY.DEFAULT;
		}
	}

	public void SetAttach(FloatingAttachX x, FloatingAttachY y)
	{
		attachX = x;
		attachY = y;
	}

	public void SetGrow(FloatingGrowX x, FloatingGrowY y)
	{
		growX = x;
		growY = y;
	}

	public void SetOffset(float x, float y)
	{
		offsetX = x;
		offsetY = y;
	}

	public void SetOverflow(Action actionx, Action actiony)
	{
		this.onOverflowX = actionx;
		this.onOverflowY = actiony;
	}

	public void SetItemTooltipSource(ItemTooltipSource source)
	{
		this.itemTooltipSource = source;
	}

	GameObject goRef;
	GameObject goParent;

	Vector3 relativePos;

	protected override void OnRefreshRequested(List<int> types)
	{
		// Nothing happens before the first AttachPosition. Otherwise the anchor is recomputed from
		// the stored reference and the panel is shown again.
		if (this.goRef == null)
		{
			return;
		}
		AttachPosition(goRef, goParent);
		Show();
	}


	public void AttachPosition(GameObject gRef, GameObject gParent = null)
	{
		// Stored before the working check, so a later refresh or overflow can still reattach.
		goRef = gRef;
		goParent = gParent;

		if (!this.working)
		{
			return;
		}
		if (gParent != null)
		{
			this.gameObject.transform.SetParent(gParent.transform);
		}
		this.transform.MoveToFront();
		RectTransform rect = transform as RectTransform;
		Vector2 vPivot = new Vector2();
		// The pivot is the corner the panel grows from: right uses x 0, left uses x 1 and both
		// uses x 0.5. For y, DEFAULT uses 0 so the panel grows up from the anchor, and BOTTOM uses
		// 1 so it hangs down.
		if (growX == FloatingGrowX.RIGHT)
		{
			vPivot.x = 0;
		}
		if (growX == FloatingGrowX.BOTH)
		{
			vPivot.x = 0.5f;
		}
		if (growX == FloatingGrowX.LEFT)
		{
			vPivot.x = 1;
		}
		if (growY == FloatingGrowY.DEFAULT)
		{
			vPivot.y = 0;
		}
		if (growY == FloatingGrowY.BOTH)
		{
			vPivot.y = 0.5f;
		}
		if (growY == FloatingGrowY.BOTTOM)
		{
			vPivot.y = 1;
		}

		rect.pivot = vPivot;


		Vector3[] allpos = UIX.GetPositionInCanvas(gRef);

		// Only the anchor is stored here; Update adds the offsets and writes the real position.
		this.relativePos = new Vector3();

		if (attachX == FloatingAttachX.RIGHT)
		{
			relativePos.x = allpos[3].x;
		}
		if (attachX == FloatingAttachX.LEFT)
		{
			relativePos.x = allpos[0].x;
		}
		if (attachX == FloatingAttachX.CENTER)
		{
			relativePos.x = (allpos[1].x + allpos[2].x) / 2;
		}
		if (attachY == FloatingAttachY.DEFAULT)
		{
			relativePos.y = allpos[1].y;
		}
		if (attachY == FloatingAttachY.BOTTOM)
		{
			relativePos.y = allpos[0].y;
		}
		if (attachY == FloatingAttachY.CENTER)
		{
			relativePos.y = (allpos[2].y + allpos[3].y) / 2;
		}

		// Moved off screen until the next Update places it from relativePos.
		transform.position = new Vector3(-Screen.width, -Screen.height, 0);

		Show();
	}

	public void LockSide()
	{
		this.sideLocked = true;
	}

	public void SetSideOut(float x, float y)
	{
		posOut = new Vector3(x, y);
	}

	public void SetSideIn(float x, float y)
	{
		posIn = new Vector3(x, y);
	}

	public Task FadeInFromLeft()
	{
		if (!this.working)
		{
			// Returns null rather than a Task when working is false, so awaiting callers must
			// check for null.
			return null;
		}
		transform.StopMoving();
		this.gameObject.FadeTo(1, this.aniDuration);
		transform.SetAnchored(posOut);
		// The returned task is the slide; the fade runs alongside it without being awaited. In
		// FadeOutToLeft, by contrast, the fade is returned.
		return transform.TranslateTo(posIn, this.aniDuration);
	}

	public Task FadeOutToLeft()
	{
		if (!this.working)
		{
			return null;
		}
		transform.StopMoving();
		transform.SetAnchored(posIn);
		transform.TranslateTo(posOut, this.aniDuration);
		return this.gameObject.FadeTo(0, this.aniDuration);
	}

	public override void Update()
	{
		base.Update();

		if (goRef == null)
		{
			return;
		}

		if (overflowing)
		{
			return;
		}

		Vector3 newPos = this.relativePos;
		newPos.x += this.offsetX;
		newPos.y += this.offsetY;

		RectTransform rect = this.transform as RectTransform;
		// The layout is rebuilt first so the rect width and height match the current content
		// before the edge checks.
		LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
		Rect myRect = rect.rect;

		if (this.growX == FloatingGrowX.BOTH)
		{
			float middleWidth = myRect.width / 2f;
			// For example, a panel 200 wide anchored at x 50 gives 50 - 100 < 0, so x becomes 110
			// and the left edge sits 10 px inside the screen.
			if (newPos.x - middleWidth < 0)
			{
				newPos.x = middleWidth + 10;
			}
			if (newPos.x + middleWidth > Screen.width)
			{
				newPos.x = Screen.width - middleWidth - 10;
			}
		}
		if (this.growY == FloatingGrowY.BOTH)
		{
			float middleHeight = myRect.height / 2f;
			if (newPos.y - middleHeight < 0)
			{
				newPos.y = middleHeight + 10;
			}
			if (newPos.y + middleHeight > Screen.height)
			{
				newPos.y = Screen.height - middleHeight - 10;
			}
		}

		// For example, on a 1920 px screen, anchor x 1800 plus width 200 overruns. The panel then
		// either fires the callback and freezes, or mirrors to the other side. Each branch
		// returns, so at most one edge is handled per frame.
		if (this.growX == FloatingGrowX.RIGHT && newPos.x + myRect.width > Screen.width)
		{
			if (this.onOverflowX != null)
			{
				this.overflowing = true;
				this.onOverflowX?.Invoke();
				return;
			}
			else
			{
				if (attachX == FloatingAttachX.RIGHT)
				{
					attachX = FloatingAttachX.LEFT;
				}
				else if (attachX == FloatingAttachX.LEFT)
				{
					attachX = FloatingAttachX.RIGHT;
				}
				if (growX == FloatingGrowX.RIGHT)
				{
					growX = FloatingGrowX.LEFT;
				}
				else if (growX == FloatingGrowX.LEFT)
				{
					growX = FloatingGrowX.RIGHT;
				}
				this.offsetX = -this.offsetX;
				// Recomputes the pivot and anchor for the mirrored settings; the new position is
				// applied on the following Update.
				AttachPosition(goRef, goParent);
			}
			return;
		}
		else if (growX == FloatingGrowX.LEFT && newPos.x - myRect.width < 0)
		{
			if (this.onOverflowX != null)
			{
				this.overflowing = true;
				this.onOverflowX?.Invoke();
				return;
			}
			else
			{
				if (attachX == FloatingAttachX.LEFT)
				{
					attachX = FloatingAttachX.RIGHT;
				}
				else if (attachX == FloatingAttachX.RIGHT)
				{
					attachX = FloatingAttachX.LEFT;
				}
				if (growX == FloatingGrowX.LEFT)
				{
					growX = FloatingGrowX.RIGHT;
				}
				else if (growX == FloatingGrowX.RIGHT)
				{
					growX = FloatingGrowX.LEFT;
				}
				this.offsetX = -this.offsetX;
				AttachPosition(goRef, goParent);
			}
			return;
		}

		// An upward-growing panel past the top edge is handled like horizontal overflow: the
		// callback fires if one is set, otherwise the attach, grow and offset are flipped.
		if (this.growY == FloatingGrowY.DEFAULT && newPos.y + myRect.height > Screen.height)
		{
			if (this.onOverflowY != null)
			{
				this.overflowing = true;
				this.onOverflowY?.Invoke();
				return;
			}
			else
			{
				if (attachY == FloatingAttachY.DEFAULT)
				{
					attachY = FloatingAttachY.BOTTOM;
				}
				else if (attachY == FloatingAttachY.BOTTOM)
				{
					attachY = FloatingAttachY.TOP;
				}
				if (growY == FloatingGrowY.DEFAULT)
				{
					growY = FloatingGrowY.BOTTOM;
				}
				else if (growY == FloatingGrowY.BOTTOM)
				{
					growY = FloatingGrowY.TOP;
				}
				this.offsetY = -this.offsetY;
				AttachPosition(goRef, goParent);
			}
			return;
		}
		else if (this.growY == FloatingGrowY.BOTTOM && newPos.y - myRect.height < 0)
		{
			if (this.onOverflowY != null)
			{
				this.overflowing = true;
				this.onOverflowY?.Invoke();
				return;
			}
			else
			{
				if (attachY == FloatingAttachY.BOTTOM)
				{
					attachY = FloatingAttachY.DEFAULT;
				}
				else if (attachY == FloatingAttachY.DEFAULT)
				{
					attachY = FloatingAttachY.BOTTOM;
				}
				if (growY == FloatingGrowY.BOTTOM)
				{
					growY = FloatingGrowY.DEFAULT;
				}
				else if (growY == FloatingGrowY.DEFAULT)
				{
					growY = FloatingGrowY.BOTTOM;
				}
				this.offsetY = -this.offsetY;
				AttachPosition(goRef, goParent);
			}
			return;
		}

		// The position is rewritten every frame from the stored anchor; the anchor changes only
		// when the panel reattaches.
		transform.position = newPos;
	}
}
