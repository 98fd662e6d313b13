using UnityEngine;

// Makes sure UI adjust to screen regardless of size
// Inspired by https://forum.unity.com/threads/canvas-scaling-for-dummies.858491/#post-5673137
public static class ScreenScaling
{

    /// <summary>
    /// Reference resolution for canvas scaling; the aspect is 1920:1080, or 16:9.
    /// </summary>
    public const float ReferenceWidth = 1920f;
    public const float ReferenceHeight = 1080f;

}
