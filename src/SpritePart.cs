/*
 * Wraps one visible piece of a character or effect. It binds a SpriteRenderer and/or UI Image
 * found under the controller's sprite object, loads a Spritesheet for it, and on each SetFrame
 * copies the chosen cell's sprite and the sheet color to whichever targets exist. Positions are
 * rebuilt from the first recorded local position plus the frame's pixel offset, body and facing
 * nudges and a flip correction, then scaled for the target. A locked Z overrides depth on every
 * position write. SpritePartFrame and SpritePartFull choose names and sheet paths from the
 * controller for layered, outfit or basic sheets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class SpritePart {
    private bool debugMissingFrame = false;
    public string namePart;
    public string nameOutfit;
    public string nameLayer;
    public string fullPath = "";
    public GameObject goSprite;
    public GameObject goPart;
    public Image image;
    protected SpriteController ctrl;
    public SpriteRenderer render;
    public Spritesheet sheet;
    public SortingGroup sortGroup;
    public Vector3 originalPosition;
    private bool positioned = false;
    internal bool loaded = false;
    private bool flipX = false;
    public bool visible = true;
    private Material originalMat;

    private int customAddBodyFlipX = 0;
    /// <summary>
    /// Extra X shift keyed by the controller GameObject's name; LoadSheet(string) copies a matching
    /// value into customAddBodyFlipX, which SetFrame adds for a flipped basic Body part.
    /// </summary>
    private Dictionary<string, int> addBodyX = new Dictionary<string, int>() {
        { "assaulter-default", +3 },
        { "archer-default", +2 },
        { "amazon-default", +2 },
        { "pyromancer-default", +2 },
        { "necromancer-default", +2 },
        { "guardian-default", +1 },
        { "paladinolea-default", +3 },
        { "clericgariot-default", +2 },
    };

    /// <summary>
    /// While lockedZ is set, SetPosition, SetRenderPosition and SetImagePosition all replace z with
    /// zValue.
    /// </summary>
    private bool lockedZ = false;
    private float zValue;

    /// <summary>
    /// Looks up the child named part under the controller's sprite object; if there is none,
    /// goPart, render and image stay unset and later calls skip them. The renderer's material is
    /// kept so SetMaterial(null) can restore it.
    /// </summary>
    protected void SetImgAndSprite(string part) {
        Transform t = ctrl.goSprite.transform.Find(part);
        if (t == null) { return; }
        goPart = t.gameObject;
        render = goPart.GetComponent<SpriteRenderer>();
        sortGroup = goPart.GetComponent<SortingGroup>();
        image = goPart.GetComponent<Image>();
        SetOriginalPosition(goPart.transform.localPosition);
        if (render != null)
            originalMat = render.material;
    }

    public void SetMaterial(string fullPath) {
        this.fullPath = fullPath;
        // A null path restores the material captured in SetImgAndSprite; any other path is loaded
        // from Resources.
        if (render != null) render.material = fullPath != null ? Resources.Load<Material>(fullPath) : originalMat;
    }

    /// <summary>
    /// Only the first call records a position, so later calls cannot move the base that SetFrame
    /// and ResetPosition build on.
    /// </summary>
    private void SetOriginalPosition(Vector3 newpos) {
        if (positioned) { return; }
        originalPosition = newpos;
        positioned = true;
    }

    public void SetMaterialValue(string key, float value) {
        if (render == null) { return; }
        render.material.SetFloat(key, value);
    }

    public void SetMaterialValue(string key, Color value) {
        if (render == null) { return; }
        render.material.SetColor(key, value);
    }

    public void SetColor(string hex) {
        // Null or empty input falls back to white, a neutral tint.
        if (hex == null || hex == "") { hex = "#FFFFFF"; }
        Color color = UIX.GetColor(hex);
        if (sheet != null) sheet.SetColor(color);
        if (render != null) SetMaterialValue("_Color", color);
    }

    public void LoadSheet(string fullPath, int cellsize) {
        this.fullPath = fullPath;
        sheet = Spritesheet.Get(fullPath, cellsize);
        // loaded gates SetFrame, so a sheet with no frames leaves the part unchanged on every
        // frame update.
        loaded = sheet.frames.Count > 0;
    }

    public void SetRender(SpriteRenderer render) {
        this.render = render;
        SetOriginalPosition(render.transform.localPosition);
        goPart = render.gameObject;
    }

    /// <summary>
    /// Marks the part loaded with a zero-cell sheet under the path "?", so SetFrame gets past its
    /// loaded check.
    /// </summary>
    public void LoadEmpty() {
        fullPath = "?";
        sheet = new Spritesheet(fullPath, 0);
        loaded = true;
    }

    public void LoadSheet(string fullPath) {
        this.fullPath = fullPath;
        string id = this.ctrl.gameObject.name;
        // Names absent from addBodyX keep whatever correction was stored before.
        if (addBodyX.ContainsKey(id)) {
            customAddBodyFlipX = addBodyX[id];
        }
        // Frame parts load a front/back sheet keyed by gender and a hairColor-hairShade pair: body
        // 1, color 3, shade 2 gives "male" and "3-2"; any body other than 1 means female.
        if (this is SpritePartFrame) {
            string gender = ctrl.body == 1 ? "Male" : "Female";
            sheet = Spritesheet.FrontBack(fullPath, "single", gender.ToLower(), ctrl.hairColor.ToString() + "-" + ctrl.hairShade.ToString());
        } else {
            sheet = Spritesheet.Get(fullPath);
        }
        loaded = sheet.frames.Count > 0;
    }

    public void SetFrame(int row, int col) {
        if (!loaded) { return; }
        // Without a controller, body -1 and empty facing and state skip every body nudge below.
        int body = -1;
        string facing = "";
        string state = "";
        if (ctrl != null) {
            body = ctrl.body;
            facing = ctrl.facing;
            state = ctrl.state;
        }
        SpriteFrame f = sheet.GetSpriteFrame(row, col);
        if (render != null) {
            render.sprite = f != null ? f.sprite : null;
            render.color = sheet.color;
            // A missing cell or null sprite deactivates the renderer's GameObject instead of
            // leaving a stale sprite visible.
            render.gameObject.SetActive(render.sprite != null);
        }
        if (image != null) {
            image.sprite = f != null ? f.sprite : null;
            image.color = sheet.color;
            image.gameObject.SetActive(image.sprite != null);
        }
        // Returns before positioning, so a missing cell leaves the previous position in place.
        if (f == null) {
            if (debugMissingFrame) {
                Debug.LogError("failed to set frame " + row + " " + col + " " + fullPath);
                Debug.LogError("available frames are: ");
                sheet.frames.ForEach(frame => {
                    Debug.LogError(string.Format("{0}, {1}", frame.row, frame.col));
                });
            }
            return;
        }
        // Works on a local copy, so the nudges below never change the frame's stored offset.
        Vector3 add = new Vector3(f.add.x, f.add.y, f.add.z);
        // Pixel nudges per body type: body 1 facing "FR" while running gets +5 on y, and facing
        // "FR" while idle gets -3 on x.
        if (body == 1) {
            if (facing.StartsWith("F") && state == "running") { add.y += 5; }
            if (facing.EndsWith("R") && state == "idle") { add.x -= 3; }
        }
        if (body == 2) {
            if (facing.StartsWith("F") && state == "running") { add.y += 1; }
            if (facing.StartsWith("B") && state == "running") { add.y += 2; }
        }
        // Flipping mirrors X; a nonzero ctrl.addxtest replaces the stored correction, and only a
        // basic controller's Body part gets the positive correction added after mirroring.
        if (flipX) {
            add.x *= -1;
            if (ctrl.addxtest != 0) { customAddBodyFlipX = ctrl.addxtest; }
            if (ctrl.type == "basic" && namePart == "Body" && customAddBodyFlipX > 0) { add.x += customAddBodyFlipX; }
        }
        // Renderer offsets are pixels at 64 per unit: a frame add of (3, 5) becomes (0.046875,
        // 0.078125).
        if (render != null) {
            add.x /= 64;
            add.y /= 64;
            SetRenderPosition(originalPosition + add);
        }
        // Image offsets are tripled; when a renderer also exists they were already divided by 64
        // above, so both scalings apply.
        if (image != null) {
            add.x *= 3;
            add.y *= 3;
            SetImagePosition(originalPosition + add);
        }
    }

    /// <summary>
    /// Clears sprites only; GameObjects stay active and positions stay as they are.
    /// </summary>
    public void Remove() {
        if (render != null) {
            render.sprite = null;
        }
        if (image != null) {
            image.sprite = null;
        }
    }

    /// <summary>
    /// Applies z to goPart at once and remembers it for all later position writes.
    /// </summary>
    public void LockZ(float z) {
        lockedZ = true;
        zValue = z;
        if (goPart != null) {
            Vector3 p = goPart.transform.localPosition;
            p.z = z;
            goPart.transform.localPosition = p;
        }
    }

    /// <summary>
    /// Writes both goPart and the renderer's transform; when the renderer sits on goPart, the same
    /// position is set twice.
    /// </summary>
    public void SetPosition(Vector3 pos) {
        if (lockedZ) { pos.z = zValue; }
        if (goPart != null && goPart.transform != null) {
            goPart.transform.localPosition = pos;
        }
        if (render != null && render.transform != null) {
            render.transform.localPosition = pos;
        }
    }

    private void SetRenderPosition(Vector3 pos) {
        if (lockedZ) { pos.z = zValue; };
        render.transform.localPosition = pos;
    }

    private void SetImagePosition(Vector3 pos) {
        if (lockedZ) { pos.z = zValue; };
        image.transform.localPosition = pos;
    }

    public void ResetPosition() {
        SetPosition(originalPosition);
    }

    /// <summary>
    /// The product of sheet tint and color is not stored, so the next SetFrame puts sheet.color
    /// back on the targets.
    /// </summary>
    public void AddColor(Color color) {
        Color renderColor = sheet.color * color;
        if (render != null)
            render.color = renderColor;

        if (image != null)
            image.color = renderColor;

        // The material receives the raw color, not the product applied to the targets.
        SetMaterialValue("_Color", color);
    }

    public void SetAlpha(float alpha) {
        if (render != null)
            render.SetAlpha(alpha);
        if (image != null)
            image.SetAlpha(alpha);
        SetMaterialValue("_Alpha", alpha);
    }

    /// <summary>
    /// Shifts from the current local position, not originalPosition, so repeated calls add up until
    /// the next SetFrame or ResetPosition.
    /// </summary>
    public void AddX(float x) {
        if (image != null) {
            SetImagePosition(image.transform.localPosition + new Vector3(x, 0));
        }
        if (render != null) {
            SetRenderPosition(render.transform.localPosition + new Vector3(x, 0));
        }
    }

    /// <summary>
    /// The renderer mirrors through flipX and an Image through negative X scale; SetFrame reads the
    /// stored flag to mirror offsets.
    /// </summary>
    public void SetFlip(bool flipX) {
        this.flipX = flipX;
        if (render != null) {
            render.flipX = flipX;
        }
        if (image != null) {
            image.transform.localScale = new Vector3(flipX ? -1 : 1, 1, 1);
        }
    }

    /// <summary>
    /// Does nothing here; subclasses load a sheet from path.
    /// </summary>
    public virtual void SetPath(string path) { }
}

public class SpritePartFrame : SpritePart {

    /// <summary>
    /// Part and layer combine into the child name, e.g. "Head" and "Hair" give "Head(Hair)"; ctrl
    /// must be set before SetImgAndSprite and SetPath, which both read it.
    /// </summary>
    public SpritePartFrame(SpriteController ctrl, string part, string layer, string path) {
        namePart = part + "(" + layer + ")";
        nameLayer = layer;
        this.ctrl = ctrl;
        SetImgAndSprite(namePart);
        SetPath(path);
    }

    public override void SetPath(string path) {
        LoadSheet(path);
        // Hair layers retint the loaded sheet from the controller, passing shade before color.
        if (nameLayer == "Hair") {
            int hairColor = ctrl.hairColor;
            int hairShade = ctrl.hairShade;
            sheet.SetColorShade(hairShade, hairColor);
        }
    }
}

public class SpritePartFull : SpritePart {

    private int cols, rows;

    /// <summary>
    /// Outfit controllers build "part(layer)" names and a path such as
    /// Outfits/Male/Torso/Robe(Back) for part Torso, costume Robe, layer Back and body 1, with the
    /// grid defaulting to 8 by 8; an empty or null costume loads an empty sheet. Basic controllers
    /// bind the child named part and load filename directly. Any other type leaves the part unbound
    /// and unloaded.
    /// </summary>
    public SpritePartFull(SpriteController sprCtrl, string part = null, string filename = null, string costume = null, string layer = null, int ncols = -1, int nrows = -1) {
        ctrl = sprCtrl;
        cols = ncols;
        rows = nrows;
        if (ctrl.type == "outfit") {
            namePart = part;
            nameOutfit = costume;
            nameLayer = layer;
            if (nameLayer != null) {
                namePart = namePart + "(" + nameLayer + ")";
                nameOutfit = nameOutfit + "(" + nameLayer + ")";
            }
            string gender = ctrl.body == 1 ? "Male" : "Female";
            SetImgAndSprite(namePart);
            if (ncols < 0) { cols = 8; }
            if (nrows < 0) { rows = 8; }
            if (costume == "" || costume == null) {
                LoadEmpty();
                return;
            }
            SetPath("Outfits/" + gender + "/" + part + "/" + nameOutfit);
        }
        if (ctrl.type == "basic") {
            namePart = part;
            SetImgAndSprite(part);
            LoadSheet(filename);
        }
    }

    public override void SetPath(string path) {
        LoadSheet(path);
    }
}
