/*
 * Places a UI object at an offset from a grid cell's screen position and animates it each frame
 * once Show has been called. It can fade in over the first 30% and out over the last 30% of a
 * two-second run, rise by up to 50 units with a cubic ease-out, and destroy itself at the end.
 * Position is rebuilt every frame from the stored cell instead of being kept.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FloatingFixedThing : MonoBehaviour
{
    public bool animateY;
    public bool animateAlpha;
    public bool destroyAfter;
    public float offsetY;
    public float offsetX;

    private Vector3Int cell;
    private float dtDuration = 2f;
    private float addy = 50f;
    private float dtShow;
    private bool isShowing;

    public Vector3 GetCellPos()
    {
        var pos = UIX.GetCellCamPos(cell);
        pos.y -= 30;
        return pos;
    }

    public void Show(Vector3Int cell)
    {
        this.cell = cell;
        var offset = new Vector3(offsetX, offsetY, 0);
        gameObject.transform.position = GetCellPos() + offset;
        gameObject.SetActive(true);
        isShowing = true;
    }

    private void Update()
    {
        if (!isShowing)
        {
            return;
        }

        dtShow += Time.deltaTime;
        // Progress is clamped to 1, so the animation stops at its end; after one second, per is
        // 0.5.
        float per = dtShow / dtDuration;
        if (per > 1)
        {
            per = 1f;
        }

        if (animateAlpha)
        {
            float alpha = 1f;
            // At per 0.15 alpha is 0.5, and at per 0.85 alpha is 0.5.
            if (per <= 0.3)
            {
                alpha = per / 0.3f;
            }
            if (per >= 0.7)
            {
                alpha = (1f - per) / 0.3f;
            }
            gameObject.SetAlpha(alpha);
        }

        var offset = new Vector3(offsetX, offsetY, 0);
        if (animateY)
        {
            float easing = EasingFunctions.Cubic.Out(per);
            // The eased rise replaces offsetY rather than adding to it.
            offset.y = easing * addy;
        }
        gameObject.transform.position = GetCellPos() + offset;

        if (destroyAfter && per >= 1)
        {
            Destroy(gameObject);
        }
    }
}
