/*
 * Lifts a 2D integer vector into 3D, with z set to 0.
 */
using UnityEngine;

public static class Vector2Int_Extensions {
    public static Vector3Int To3(this Vector2Int entry) {
        return new Vector3Int(entry.x, entry.y, 0);
    }
}
