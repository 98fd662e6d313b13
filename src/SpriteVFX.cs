/*
 * Plays a sprite effect on front and/or back renderers. Each requested layer gets a SpritePart
 * loaded from a VFXs sheet with 144-pixel cells, and Update shows cell (0, index) on every part.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpriteVFX {
    public string code;
    public string flags;
    public string casterFacing;
    public int index = 0;
    public int max = 0;
    public int frames = 0;
    public float timer = 0;
    public float tick = 0;
    public float duration = 0;

    public List<SpritePart> parts = new List<SpritePart>();

    public SpriteVFX(string code, string flags, float tick, string facing) {
        this.code = code;
        this.flags = flags;
        casterFacing = facing;
        // tick arrives in milliseconds and 0 means 100; 50 becomes 0.05 seconds per frame.
        if (tick == 0) { tick = 100; }
        this.tick = tick / 1000f;
    }

    /// <summary>
    /// Adds a part only when flags contains flag and otherwise appends null, so each call takes one
    /// list slot. With "d" the caster's facing joins the path: code "fire", facing "FR" and flag
    /// "f" give "VFXs/fire-FR-front". duration is the largest frame count seen times tick.
    /// </summary>
    public void AddPart(string flag, SpriteRenderer render) {
        if (flags.Contains(flag)) {
            var part = new SpritePart();
            var s_fb = flag == "f" ? "front" : "back";
            if (flags.Contains("d")) {
                s_fb = casterFacing + "-" + s_fb;
            }
            part.LoadSheet("VFXs/" + code + "-" + s_fb, 144);
            part.SetRender(render);
            parts.Add(part);
            part.sheet.frames.ForEach(f => {
                max = System.Math.Max(max, f.col);
            });
            frames = System.Math.Max(frames, part.sheet.frames.Count);
            duration = frames * tick;
        } else {
            parts.Add(null);
        }
    }

    /// <summary>
    /// Leaves index as it is; the frame shown changes only when something else sets index between
    /// calls.
    /// </summary>
    public void Update() {
        int row = 0;
        foreach (var part in parts) {
            part?.SetFrame(row, index);
        }
    }

    public void Remove() {
        foreach (var part in parts) {
            part?.Remove();
        }
    }

}
