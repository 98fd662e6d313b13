using System;
using UnityEngine;

/// <summary>
/// Moves its transform from start to end over duration seconds along the easing curve, then calls
/// onDone with the end position and removes itself. Removing it earlier stops the move without
/// onDone.
/// </summary>
public class CustomInterpolation : MonoBehaviour
{
    public Vector3 start;
    public Vector3 end;
    public float duration;
    public Func<float, float> easing;
    public Action<Vector3> onDone;

    private float elapsed;

    private void Update()
    {
        elapsed += Time.deltaTime;
        // A zero duration jumps straight to the end.
        float progress = duration > 0 ? Mathf.Clamp(elapsed / duration, 0f, 1f) : 1f;
        float eased = easing != null ? easing(progress) : progress;
        transform.position = start + (end - start) * eased;
        if (progress < 1f) return;
        Destroy(this);
        onDone?.Invoke(end);
    }
}
