/*
 * Drives the battle camera. The orthographic size follows a zoom level and the screen width. Cells
 * map to world points on the last floor's tilemap, and the camera either jumps there or eases
 * there through a CustomInterpolation component. The first position set becomes the center that
 * edge panning is limited around. Outside the editor, Update pans while the mouse is in a border
 * strip, speeding up each frame and resetting speed when stopped.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Threading.Tasks;

public class CameraBattle : MonoBehaviour {
	[SerializeField] private float panAddX;
	[SerializeField] private float panAddY = 0.5f;
	[SerializeField] private float panSpeed = 4f;
	private int zoom = 256;
	private int zoombase = 256;
	private const float refOrthographicSize = 2.34375f;
	private Vector3 centerPosition = Vector3.zero;
	private Vector3 lastPosition = Vector3.zero;
	private float speed = 0.5f;
	private float speedBase = 0.5f;
	private float speedAdd = 0.07f;
	private float speedMax = 5;
	private float borderSize = 30f;
	private float maxDiffX = 2.5f;
	private float maxDiffY = 1.3f;
	private Camera camera;
	public static CameraBattle _this;
	private CustomInterpolation currentCI;
	
	public static CameraBattle Get() {
		// Get falls back to the main camera's component when no instance has registered in Awake.
		if (_this == null && Camera.main != null) {
			_this = Camera.main.GetComponent<CameraBattle>();
		}
		return _this;
	}

	private void Awake() {
		_this = this;
		camera = GetComponent<Camera>();
		UpdateOrthographicSize();
	}
	
	private void OnDestroy() {
		_this = null;
	}
	
	public void AdjustZoom(int value) {
		// Each step moves zoom by 10 within 100–500; 256 is the base, giving relative zoom 1.
		zoom = Mathf.Clamp(zoom + (value*10), 100, 500);
		UpdateOrthographicSize();
	}

	public float GetRelativeZoom() {
		return (float)zoom / zoombase;
	}
	
	public void UpdateOrthographicSize() {
		if (camera == null) return;
		float arRatio = Screen.width /ScreenScaling.ReferenceWidth;
		// Size shrinks as zoom grows. At the reference width, zoom 256 gives 2.34375 and zoom 500
		// gives about 1.2.
		camera.orthographicSize = (refOrthographicSize/arRatio) / GetRelativeZoom();
	}

	public async Task<bool> PanToCell(Vector3Int cell, bool smoothly = false) {
		Vector3 target = GetPositionFromCell(cell);
		if (smoothly) {
			SetMoving(target);
			// Waits 600 ms per second of tween duration, so it returns before the tween ends.
			await Task.Delay(Mathf.RoundToInt(currentCI.duration * 600));
		}
		else {
			SetPosition(target);
		}
		return true;
	}

	public Vector3 GetPositionFromCell(Vector3Int cell) {
		GridController gCtrl = GridController.Get();
		List<FloorData> floors = gCtrl.GetFloors();
		// The last floor in the list is used, and the cell's z is dropped.
		int floor = floors[floors.Count - 1].number;
		Vector3Int sCell = new Vector3Int(cell.x, cell.y, 0);
		Vector3 target = gCtrl.GetTilemapByZ(floor, "floor").GetCellCenterWorld(sCell);
		target.x += panAddX;
		target.y += panAddY;
		return target;
	}
	
	public void SnapToCell(Vector3Int cell) {
		Vector3 target = GetPositionFromCell(cell);
		SetPosition(target);
	}
	
	public void SetPosition(Vector3 pos) {
		pos.z = transform.position.z;
		lastPosition = transform.position = pos;
		// The center is set only while still zero, so later snaps don't move the pan limits.
		if (centerPosition == Vector3.zero) {
			centerPosition = pos;
		}
	}
	
	public void OffsetY(float offset) {
		if (offset == 0) return;
		// The offset is relative to lastPosition, so repeated calls replace rather than add up.
		transform.position = lastPosition + new Vector3(0, offset);
	}
	
	public void SetMoving(Vector3 pos) {
		pos.z = transform.position.z;
		// Any running tween is destroyed first. Duration grows with distance, so 2 units at
		// panSpeed 4 take 0.5 s.
		if (currentCI != null) Destroy(currentCI);
		currentCI = gameObject.AddComponent<CustomInterpolation>();
		currentCI.easing = EasingFunctions.Quadratic.Out;
		currentCI.start = transform.position;
		currentCI.end = pos;
		currentCI.duration = Vector3.Distance(currentCI.start, currentCI.end) / panSpeed;
		currentCI.onDone = v => {
			SetPosition(v);
			currentCI = null;
		};
	}

	private void MoveOnBorders() {
		if (!SettingsController.GetSetting(BooleanSetting.EDGE_PANNING)) return;
		float mouseX = Input.mousePosition.x;
		float mouseY = Input.mousePosition.y;
		Vector3 rel = Vector3.zero;
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		// With the mouse outside the window nothing moves and the speed is not reset.
		if (mouseX < 0 || mouseX > screenWidth || mouseY < 0 || mouseY > screenHeight) return;
		if (mouseX > screenWidth - borderSize) rel.x = 1;
		if (mouseX < borderSize) rel.x = -1;
		if (mouseY > screenHeight - borderSize) rel.y = 1;
		if (mouseY < borderSize) rel.y = -1;
		if (rel != Vector3.zero) {
			Vector3 to = transform.position + (rel * speed * Time.deltaTime);
			float deltaX = to.x - centerPosition.x;
			float deltaY = to.y - centerPosition.y;
			// Each axis is held in place only when moving further in that direction would pass
			// maxDiff from the center.
			if (rel.x > 0 && deltaX > maxDiffX) to.x = transform.position.x;
			if (rel.x < 0 && deltaX < maxDiffX * -1) to.x = transform.position.x;
			if (rel.y > 0 && deltaY > maxDiffY) to.y = transform.position.y;
			if (rel.y < 0 && deltaY < maxDiffY * -1) to.y = transform.position.y;
			if (to == transform.position) {
				speed = speedBase;
				return;
			}
			transform.position = to;
			// Speed rises 0.07 per panning frame up to 5, and resets to 0.5 once blocked or idle.
			speed = Mathf.Min(speed + speedAdd, speedMax);
		}
		else {
			speed = speedBase;
		}
	}

	private void Update() {
		if (!Application.isEditor) {
			MoveOnBorders();
		}
	}
}
