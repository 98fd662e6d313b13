/*
 * Keeps an orthographic camera at a whole-number multiple of a target resolution and can snap the
 * followed position to the pixel grid. Start configures the camera and sizes it, and Update
 * resizes it again whenever the screen size changes, then moves to the follow target.
 * ResizeCamToTargetSize writes the scaled pixels-per-unit to a static field that FixPos also
 * reads, so every instance and caller shares the last computed grid.
 */
using UnityEngine;
 

public class PixelPerfectCam : MonoBehaviour {
    public Vector2 targetViewportSizeInPixels = new Vector2(480, 320);
    public GameObject followTarget;
    public bool lockToPixels = true;
    public float pixelsPerUnit = 32f;

	protected void Start(){
        _camera = GetComponent<Camera>();

		if (!_camera) {
			Debug.LogWarning("No camera for pixel perfect cam to use");
			return;
		}

		_camera.orthographic = true;	

        ResizeCamToTargetSize();
    }

    private Camera _camera;
    private int _currentScreenWidth;
    private int _currentScreenHeight;
    private Vector2 _winSize;
    static float _pixelLockedPPU = 32;

	public void ResizeCamToTargetSize(){
        if (_currentScreenWidth != Screen.width || _currentScreenHeight != Screen.height){
            float widthRatio = Screen.width / targetViewportSizeInPixels.x;
            float heightRatio = Screen.height / targetViewportSizeInPixels.y;
            float minRatio;
            if (widthRatio > heightRatio)
            {
                minRatio = heightRatio;
            }
            else{
                minRatio = widthRatio;
            }
            
            // A 1280x720 screen against 480x320 gives ratios 2.67 and 2.25; the smaller floors to
            // scale 2, and screens smaller than the target clamp to 1.
            int pixelScale = Mathf.FloorToInt(minRatio);
            if (pixelScale < 1)
                pixelScale = 1;

            // The first two divisions are integer ones: for 720 high at scale 2 and 32 PPU, 360/2
            // = 180, then 180/32 = 5.625.
            float orthoSize = ((Screen.height / 2) / pixelScale) / pixelsPerUnit;
            _camera.orthographicSize = orthoSize;
            _pixelLockedPPU = pixelScale * pixelsPerUnit;
        }
        // Recorded on every call so that Update can detect a size change on a later frame.
        _winSize = new Vector2(Screen.width, Screen.height);
    }

    static public Vector3 FixPos(Vector3 pos){
        // Rounds to the nearest grid step: with 64, x = 1.01 becomes round(64.64) = 65, giving
        // 1.015625; z is kept.
        float ux = Mathf.Round(_pixelLockedPPU * pos.x);
        float uy = Mathf.Round(_pixelLockedPPU * pos.y);
        return new Vector3(ux / _pixelLockedPPU, uy / _pixelLockedPPU, pos.z);
    }

	public void Update(){
        if (_winSize.x != Screen.width || _winSize.y != Screen.height)
        {
            ResizeCamToTargetSize();
        }

        if (_camera && followTarget){
            Vector2 vPos = new Vector2(followTarget.transform.position.x, followTarget.transform.position.y);

            // Same rounding as FixPos, computed even when lockToPixels is off.
            float ux = Mathf.Round(_pixelLockedPPU * vPos.x);
            float uy = Mathf.Round(_pixelLockedPPU * vPos.y);
            if (lockToPixels)
                transform.position = new Vector3(ux / _pixelLockedPPU, uy / _pixelLockedPPU, transform.position.z);
            else
                transform.position = new Vector3(vPos.x, vPos.y, transform.position.z);
        }
	}

}
