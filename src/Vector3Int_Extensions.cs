/*
 * Helpers for integer grid vectors: dropping z, and measuring the angle from one cell to another.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public static class Vector3Int_Extensions {

    public static float AngleTo(this Vector3Int entry, Vector3Int other, bool forcePositive) {
        Vector2Int me = entry.To2();
        Vector2Int to = other.To2();
        var angle = Mathf.Atan2((to - me).y, (to - me).x) * 57.29578f;
        // Identical cells return -1. With forcePositive, non-positive angles gain 360, so a target
        // directly along +x gives 360 rather than 0.
        if (to == me) return -1;
        if (angle <= 0 && forcePositive) angle += 360;
        return angle;
    }

    public static Vector2Int To2(this Vector3Int entry) {
        return new Vector2Int(entry.x, entry.y);
    }

    public static Vector3Int ToLocal(this Vector3Int entry) {
        return new Vector3Int(entry.x, entry.y, 0);
    }
}
