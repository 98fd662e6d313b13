/*
 * Formats a Vector3 as "(x, y, z)", using each float's default string form.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public static class Vector3_Extensions {
    public static string Full(this Vector3 entry) {
        return "(" + entry.x + ", " + entry.y + ", " + entry.z + ")";
    }
}
