/*
 * Describes sprite animations as ScriptableObject assets. SpriteScript holds per-state frame
 * counts and, for each facing FL, FR, BR and BL, an integer step and a Vector3 offset, with two
 * presets that set all of them at once. SpritePartScript uses those counts to split the sprites
 * under a Resources path into six front/back arrays. GetFrame then picks an array by state and
 * facing, falling back to idle, and loops the frame number over it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SpritePartScript", menuName = "SpritePartScript")]
public class SpritePartScript : ScriptableObject {
    [SerializeField] private SpriteScript spriteScript;
    [SerializeField] private string spritePath;

    [SerializeField] private Sprite[] frontRunningFrames = null;
    [SerializeField] private Sprite[] backRunningFrames = null;
    [SerializeField] private Sprite[] frontIdleFrames = null;
    [SerializeField] private Sprite[] backIdleFrames = null;
    [SerializeField] private Sprite[] frontGatheringFrames = null;
    [SerializeField] private Sprite[] backGatheringFrames = null;

    /// <summary>
    /// A facing that starts with "F" selects front arrays, anything else back. Unknown states and
    /// empty running or gathering arrays fall back to idle; with 8 running frames, frame 11 returns
    /// index 3.
    /// </summary>
    public Sprite GetFrame(string state, string facing, int frame) {
        Sprite[] frames = new Sprite[] { };
        bool front = facing.StartsWith("F");
        if (state == "running") {
            frames = front ? frontRunningFrames : backRunningFrames;
        }
        if (state == "gathering") {
            frames = front ? frontGatheringFrames : backGatheringFrames;
        }
        if (frames == null || frames.Length == 0) {
            frames = front ? frontIdleFrames : backIdleFrames;
        }
        if (frames.Length == 0) { return null; }
        int index = frame % frames.Length;
        return frames[index];
    }

    /// <summary>
    /// Rebuilds only when the loaded sprite count equals twice the sum of the three sizes: 8
    /// running, 1 idle and 1 gather need 20 sprites, otherwise the arrays keep their old contents.
    /// </summary>
    public void ReloadFrames() {
        int nrunning = spriteScript.runningSize;
        int nidle = spriteScript.idleSize;
        int ngather = spriteScript.gatherSize;
        int target = (nrunning + nidle + ngather) * 2;
        var sprites = Resources.LoadAll<Sprite>(spritePath);
        if (target != sprites.Length) { return; }
        var subsets = new List<SpritePartScriptSubset> {
            new SpritePartScriptSubset(nrunning),
            new SpritePartScriptSubset(nrunning),
            new SpritePartScriptSubset(nidle),
            new SpritePartScriptSubset(ngather),
            new SpritePartScriptSubset(nidle),
            new SpritePartScriptSubset(ngather)
        };
        // Each sprite goes to the first subset with room, and zero-size subsets take none, so the
        // loaded order must be front running, back running, front idle, front gathering, back
        // idle, back gathering.
        foreach (var sprite in sprites) {
            foreach (var subset in subsets) {
                if (subset.filled < subset.size) {
                    subset.frames[subset.filled] = sprite;
                    subset.filled += 1;
                    break;
                }
            }
        }
        int index = 0;
        frontRunningFrames = subsets[index++].frames;
        backRunningFrames = subsets[index++].frames;
        frontIdleFrames = subsets[index++].frames;
        frontGatheringFrames = subsets[index++].frames;
        backIdleFrames = subsets[index++].frames;
        backGatheringFrames = subsets[index++].frames;
    }
}

/// <summary>
/// Fixed-size buffer; filled counts how many slots ReloadFrames has written so far.
/// </summary>
public class SpritePartScriptSubset {
    public Sprite[] frames;
    public string state;
    public bool front;
    public int filled;
    public int size;
    public SpritePartScriptSubset(int value) {
        frames = new Sprite[value];
        size = value;
    }
}

[CreateAssetMenu(fileName = "New SpriteScript", menuName = "SpriteScript")]
public class SpriteScript : ScriptableObject {

    /// <summary>
    /// Range bounds the Inspector values; running needs at least one frame, while idle and
    /// gathering may be zero.
    /// </summary>
    [SerializeField][Range(1, 8)] public int runningSize = 8;
    [SerializeField][Range(0, 8)] public int idleSize = 1;
    [SerializeField][Range(0, 8)] public int gatherSize = 1;

    [SerializeField] private Vector2Int xyaddFL = Vector2Int.zero;
    [SerializeField] private Vector2Int xyaddFR = Vector2Int.zero;
    [SerializeField] private Vector2Int xyaddBR = Vector2Int.zero;
    [SerializeField] private Vector2Int xyaddBL = Vector2Int.zero;

    /// <summary>
    /// Only the four exact facing codes match; anything else gives zero.
    /// </summary>
    public Vector2Int GetXYAdd(string facing) {
        if (facing == "FR") { return xyaddFR; }
        if (facing == "BR") { return xyaddBR; }
        if (facing == "BL") { return xyaddBL; }
        if (facing == "FL") { return xyaddFL; }
        return Vector2Int.zero;
    }

    [SerializeField] private Vector3 offsetFL = Vector3.zero;
    [SerializeField] private Vector3 offsetFR = Vector3.zero;
    [SerializeField] private Vector3 offsetBR = Vector3.zero;
    [SerializeField] private Vector3 offsetBL = Vector3.zero;

    public Vector3 GetOffset(string facing) {
        if (facing == "FR") { return offsetFR; }
        if (facing == "FL") { return offsetFL; }
        if (facing == "BR") { return offsetBR; }
        if (facing == "BL") { return offsetBL; }
        return Vector3.zero;
    }

    /// <summary>
    /// Sets fixed steps and offsets for each facing; SetCentered puts all eight back to zero.
    /// </summary>
    public void SetSideBySide() {
        xyaddFL = new Vector2Int(0, -1);
        xyaddFR = new Vector2Int(1, 0);
        xyaddBR = new Vector2Int(0, 1);
        xyaddBL = new Vector2Int(-1, 0);
        offsetFL = new Vector3(-0.15f, -0.13f, 0.5f);
        offsetFR = new Vector3(-0.10f, -0.10f, 0.345f);
        offsetBR = new Vector3(0.15f, -0.05f, 0.57f);
        offsetBL = new Vector3(0.20f, 0.1f, 0.345f);
    }

    public void SetCentered() {
        xyaddFL = Vector2Int.zero;
        xyaddFR = Vector2Int.zero;
        xyaddBR = Vector2Int.zero;
        xyaddBL = Vector2Int.zero;
        offsetFL = Vector3.zero;
        offsetFR = Vector3.zero;
        offsetBR = Vector3.zero;
        offsetBL = Vector3.zero;
    }
}
