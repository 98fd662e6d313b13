/*
 * Transform helpers for clearing children and for moving RectTransforms by their anchored
 * position. EmptyByName destroys children whose names contain a term and searches inside the
 * others, while keeping poolable clones. The move and translate helpers work out start or end
 * points from the current anchored position and pass the animation to UIX.MoveFromTo. Any
 * transform given to them must be a RectTransform.
 */
using System.Threading.Tasks;
using UnityEngine;

public static class Transform_Extension {
    public static void Empty(this Transform transform) {
        foreach (Transform c in transform) {
            // Object.Destroy takes effect at the end of the frame, so destroying children while
            // iterating over them is fine.
            Object.Destroy(c.gameObject);
        }
    }

    public static void EmptyClones(this Transform transform, bool deep = true) {
        EmptyByName(transform, "Clone", deep);
    }

    public static void EmptyByName(this Transform transform, string term, bool deep = true) {
        foreach (Transform c in transform) {
            // The match is a case-sensitive substring test; Unity names instantiated objects with
            // a "(Clone)" suffix, which "Clone" matches.
            if (c.gameObject.name.Contains(term)) {
                //keep poolables
                if (term == "Clone" && c.GetComponent<PoolableEntry>())
                    continue;
                c.gameObject.SafeDestroy();
                continue;
            }
            // Only children that do not match are searched deeper. A matched child is destroyed
            // together with its whole subtree.
            if (deep) c.transform.EmptyByName(term);
        }
    }

    //------------------------------------------------------------------------------
    //Rect Children
    //------------------------------------------------------------------------------
    public static void MoveToFront(this Transform transform) {
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Moves the object at once and returns the new anchored position.
    /// </summary>
    public static Vector3 AddXY(this Transform transform, float addx = 0, float addy = 0) {
        transform.SetAnchored(transform.GetAdded(addx, addy));
        return transform.GetAnchored();
    }

    private static Vector3 GetAdded(this Transform transform, float addx = 0, float addy = 0) {
        Vector3 pos = transform.GetAnchored();
        pos.x += addx;
        pos.y += addy;
        return pos;
    }

    /// <summary>
    /// Animates from the current position to the current position plus the offset: from (10, 20)
    /// with addx 5, the object ends at (15, 20).
    /// </summary>
    public static Task TranslateTo(this Transform transform, float addx = 0, float addy = 0, float duration = -1, System.Func<float, float> easing = null) {
        return transform.MoveTo(transform.GetAdded(addx, addy), duration, easing);
    }

    public static Task TranslateTo(this Transform transform, Vector3 to, float duration = -1, System.Func<float, float> easing = null) {
        return transform.MoveTo(to, duration, easing);
    }

    public static void SetAnchored(this Transform transform, Vector3 pos) {
        (transform as RectTransform).anchoredPosition = pos;
    }

    public static Vector3 GetAnchored(this Transform transform) {
        return (transform as RectTransform).anchoredPosition;
    }

    public static void StopMoving(this Transform transform) {
        UIX.StopMoving(transform);
    }

    public static Task MoveTo(this Transform transform, Vector3 to, float duration = -1, System.Func<float, float> easing = null) {
        return UIX.MoveFromTo(transform, transform.GetAnchored(), to, duration, easing);
    }

    /// <summary>
    /// Jumps to the current position plus the offset and animates back to where the object was.
    /// </summary>
    public static Task TranslateFrom(this Transform transform, float addx = 0, float addy = 0, float duration = -1, System.Func<float, float> easing = null) {
        return transform.MoveFrom(transform.GetAdded(addx, addy), duration, easing);
    }

    /// <summary>
    /// Snaps to from, then animates from from plus the offset back to from. For example, from (0,
    /// 0) with addx 50 starts at (50, 0) and ends at (0, 0).
    /// </summary>
    public static Task TranslateFrom(this Transform transform, Vector3 from, float addx = 0, float addy = 0, float duration = -1, System.Func<float, float> easing = null) {
        transform.SetAnchored(from);
        from = transform.GetAdded(addx, addy);
        return transform.MoveFrom(from, duration, easing);
    }

    /// <summary>
    /// The end point is the anchored position at the moment of the call.
    /// </summary>
    public static Task MoveFrom(this Transform transform, Vector3 from, float duration = -1, System.Func<float, float> easing = null) {
        return UIX.MoveFromTo(transform, from, transform.GetAnchored(), duration, easing);
    }
}
