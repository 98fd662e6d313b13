/*
 * Builds grids of sprite frames from Resources, indexed by row and column, and keeps them in a
 * static dictionary. Get, GetBasic and FrontBack each pick a constructor and store the result
 * under a key. With useCache false, every call rebuilds the sheet and overwrites the stored entry.
 * Each constructor adds frames through AddFrame, which keeps nrows and ncols at the largest row
 * and column seen plus one. Callers then look frames up by position and may set a tint colour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Spritesheet {

    public int ncols;
    public int nrows;

    /// <summary>
    /// Keyed by resource name, or by name plus auxname for FrontBack, and shared by every caller.
    /// </summary>
    private static Dictionary<string, Spritesheet> cachedSheets = new Dictionary<string, Spritesheet>();
    /// <summary>
    /// While false, the dictionary is written on each call but never read back in place of a new
    /// sheet.
    /// </summary>
    private static bool useCache = false;

    public static Spritesheet Get (string name) {
        if (!useCache || !cachedSheets.ContainsKey (name)) {
            cachedSheets [name] = new Spritesheet (name);
        }
        return cachedSheets [name];
    }

	public static Spritesheet GetBasic (string name) { // free animated spriteset
		return Get(name);
	}
	/// <summary>
	/// Uses the same key as the one-argument Get, so when caching is on, a sheet stored by either
	/// overload is returned by the other.
	/// </summary>
	public static Spritesheet Get (string name, int cellsize) {
		if (!useCache || !cachedSheets.ContainsKey (name)) {
            cachedSheets [name] = new Spritesheet (name, cellsize);
        }
        return cachedSheets [name];
	}

	public static Spritesheet FrontBack (string name, string type, string subtype, string auxname="") {
		// type and subtype are not part of the key, so sheets that differ only in those share one
		// entry.
		string cacheKey = name+auxname;
		if (!useCache || !cachedSheets.ContainsKey (cacheKey)) {
			cachedSheets [cacheKey] = new Spritesheet (name, type, subtype);
		}
		return cachedSheets [cacheKey];
	}

    public List<SpriteFrame> frames = new List<SpriteFrame> ();
    public Color color = Color.white;

	// hardcoded: rows=6 (FL, BL, BR, FR, Dead, Summon)
	// columns: 
	// 		if head: 8 types of hats only at BL/BR (downwards)
	// 		if single: 1 col
	public Spritesheet (string name, string type,  string subtype) { 
		// Each frame refers to one of these two images, shifted by a per-frame pixel offset rather
		// than cut from a separate image.
		Sprite front = Resources.Load<Sprite>(name+"_Front");
		Sprite back = Resources.Load<Sprite>(name+"_Back");
		// Any other type leaves frames empty, so nrows and ncols stay 0.
		if (type == "head" || type == "single") {
			for (int r=0; r<6; r++) {
				int[] px = new int[1];
				int[] py = new int[1];
				// Rows 0 and 1 get eight columns and rows 2 to 5 one each, which gives 20 frames
				// in all.
				int cols = 8;
				if (r>1) {
					cols = 1;
				}
				// Columns past the end of the offset arrays use zero offsets; any subtype other
				// than female or male keeps the one-entry zero arrays.
				if (subtype == "female") {
					if (r == 0) {
						// Shifts every female front x offset right by one; for example, column 2
						// gets x = -4 + 1 = -3 and y = -2.
						int delta = 1;
						px = new int[]{-3+delta,-3+delta,-4+delta,-5+delta,-6+delta,-6+delta,-7+delta,-6+delta};
						py = new int[]{-1,0,-2,-2,-1,0,-3,-2};
					}
					if (r == 1) {
						px = new int[]{-4,-4,-5,-5,-4,-4,-4,-4};
						py = new int[]{-1,0,-3,-2,0,1,-3,-2};
					}
					if (r == 2) {
						py = new int[1];
					}
					if (r == 3) {
						px = new int[]{1};
						py = new int[]{-1};
					}
					if (r == 4) {
						px = new int[]{-2};
						py = new int[]{-9};
					}
					if (r == 5) {
						px = new int[]{-3};
						py = new int[]{-8};
					}
				}
				// Male rows 2 and 3 keep the one-entry zero offsets.
				if (subtype == "male") {
					if (r == 0) {
						px = new int[]{-4,-4,-4,-6,-7,-7,-5,-5};
						py = new int[]{-2,-1,-4,-4,-5,-4,-7,-5};
					}
					if (r == 1) {
						px = new int[]{-5,-5,-6,-5,-6,-6,-5,-5};
						py = new int[]{-1,0,-3,-2,-1,0,-4,-2};
					}
					if (r == 4) {
						px = new int[]{-7};
						py = new int[]{-7};
					}
					if (r == 5) {
						px = new int[]{-5};
						py = new int[]{-7};
					}
				}
				// Even rows use the front image and odd rows the back.
				Sprite sprite = r%2==0 ? front : back;
				for (int c=0; c<cols; c++) {
					int x = c < px.Length ? px[c] : 0;
					int y = c < py.Length ? py[c] : 0;
					AddFrame(new SpriteFrame(r,c,sprite,x,y));
				}
			}
		}
	}

	/// <summary>
	/// Each add triggers a full rescan, so the sizes are correct after every step of construction.
	/// </summary>
	private void AddFrame (SpriteFrame frame) {
		frames.Add (frame);
		UpdateSizes ();
	}

	private void UpdateSizes () {
		// Resets both counts, then takes the maximum over all frames; for example, frames at (0,7)
		// and (5,0) give nrows 6 and ncols 8.
		nrows = 0;
		ncols = 0;
		frames.ForEach(delegate(SpriteFrame f) {
			nrows = Mathf.Max(f.row+1, nrows);
       		ncols = Mathf.Max(f.col+1, ncols);
        });
	}

	// RESOURCES SPRITESHEET (1 row, many cols)
	public Spritesheet (string name, int cellsize) {
        // Frames take columns 0, 1, 2 and so on in the order LoadAll returns them, all in row 0.
        Sprite[] sprites = Resources.LoadAll<Sprite>(name);
		// An empty result leaves the sheet with no frames; only names other than "?" and those
		// ending in "back" log an error.
		if (sprites.Length == 0) {
			if (name == "?") {
				return;
			}
			if (name.EndsWith("back")) { // tile unfound no need for alarm
				return;
			}
			Debug.LogError ("Spritesheet failed to load "+name);
			return;
		}

        int col = 0;
        foreach (Sprite sprite in sprites) {
            AddFrame (new SpriteFrame (0, col, sprite));
            col += 1;
        }
	}

	// CUSTOM (item spriteset, medieval spriteset)  multi row, multi col, not regular size
    public Spritesheet (string name) {
        List<Sprite> lstSprites = Resources.LoadAll<Sprite>(name).ToList();
        // Returning here keeps Max below off an empty list, which would throw.
        if (lstSprites.Count == 0) {
            return;
        }
        // Row index per sprite, counted from the bottom of the texture, because sprite rect y
        // grows upward.
        List<int> lstRow = lstSprites.ConvertAll (s=>Mathf.RoundToInt(s.rect.y/s.rect.height));
        int maxRow = lstRow.Max() + 1;

		foreach (Sprite sprite in lstSprites) {
			Rect rect = sprite.rect;
			// Flips rows so that row 0 is the top strip; for example, with 32-pixel cells in three
			// strips, a sprite at y = 64 has raw row 2 and maxRow 3, so row = 3 - 1 - 2 = 0.
			int row = maxRow -1 - (int)(rect.y / rect.height);
			int col = (int)(rect.x / rect.width);
			AddFrame (new SpriteFrame(row,col,sprite));
		}
    }

	/// <summary>
	/// Turns a shade index from 0 to 6 into saturation and value, and a hue in degrees into the
	/// colour stored by SetColor; any other shade keeps full saturation and value.
	/// </summary>
	public void SetColorShade(int hairShade, int hairColor) {

		// HUE=< [0/360,120/360,240/360,360/360]
		// 0/360 = red
		// 120/360 = green
		// 240/360 = blue

		float saturation = 1f;
		float value = 1f;

		if (hairShade == 0) {
			saturation = 1f;
			value = 1f;
		}
		if (hairShade == 1) {
			saturation = 0.75f;
		}
		if (hairShade == 2) {
			saturation = 0.5f;
		}
		if (hairShade == 3) {
			value = 0.75f;
		}
		if (hairShade == 4) {
			value = 0.5f;
		}
		if (hairShade == 5) {
			saturation = 0.75f;
			value = 0.75f;
		}
		if (hairShade == 6) {
			saturation = 0.5f;
			value = 0.5f;
		}

		// special for hue => 360
		if (hairColor == 360) {
			// Hue 360 becomes a grey ramp: saturation is 0, and value rises from 0.3 at shade 0 to
			// 1 at shade 6, replacing the shade values set above.
			saturation = 0f;  // white
			if (hairShade == 0) {
				value = 0.3f; // normal
			}
			if (hairShade == 1) {
				value = 0.42f; // normal
			}
			if (hairShade == 2) {
				value = 0.54f; // normal
			}
			if (hairShade == 3) {
				value = 0.65f; // normal
			}
			if (hairShade == 4) {
				value = 0.76f; // normal
			}
			if (hairShade == 5) {
				value = 0.88f; // normal
			}
			if (hairShade == 6) {
				value = 1f; // normal
			}
		}

		// Hue is scaled to 0..1; for example, hairColor 60 with shade 2 gives HSV (0.167, 0.5, 1),
		// a half-saturated yellow.
		SetColor(Color.HSVToRGB(hairColor/360f, saturation, value));
	}
	
	public void SetColor (Color color) {
		// Only stores the tint; nothing in this class applies it to the sprites.
		this.color = color;
	}

	// legacy
	public SpriteFrame GetSpriteFrame (int row, int col) {
		// Returns the first frame at that position, or null when none matches.
		return frames.Find(f => f.col==col && f.row==row);
	}

	public Sprite GetSprite (int row, int col) {
		// A missing frame gives a null sprite instead of throwing.
		return GetSpriteFrame(row,col)?.sprite;
	}
}
