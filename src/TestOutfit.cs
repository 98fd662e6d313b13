/*
 * Shows a grid of outfit units, one column per facing, plus a panel that toggles their named parts
 * and changes their depths. Start builds 36 units, then one panel row per part name. Each row's
 * checkbox and depth field act on every unit through SetPartChecked and SetPartZ. All units share
 * the appearance from GetCore and the same chest outfit.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TestOutfit : TestController {
	/// <summary>
	/// Container that holds the per-part control rows.
	/// </summary>
	[SerializeField] private GameObject goParts;
    
	/// <summary>
	/// All units, with the FL column first; sprs[0] supplies the starting depths shown in the
	/// panel.
	/// </summary>
	private List<SpriteController> sprs = new List<SpriteController>();

    /// <summary>
    /// Fixed appearance used for every unit; each call returns a new object.
    /// </summary>
    private DBPlayer GetCore() {
        return new DBPlayer() {
            body = 2,
            hair_style = 1,
            hair_color = 60,
            hair_shade = 2
        };
    }

	private void Start () {
		GridController ctrl = GridController.Get();

        List<string> lstFacing = new List<string>(){"FL","BL","BR","FR"};
        int xNow = 0;
        foreach (string facing in lstFacing) {
            // Nine units per facing at x = 0, 2, 4 and 6, with y from 20 down to 4; indices 0 to 7
            // are frozen on that frame and index 8 keeps running.
            for (int i=0; i<9; i++) {
                Vector3Int coord = new Vector3Int(xNow,20-i*2,0);
                SpriteController spr = NewSprite(coord);
                spr.SetFacing(facing);
                spr.SetRunning();
                // Units without a current animation are left unlocked.
                if (i<8 && spr.currentAni != null) {
                    spr.currentAni.SetFrameIndex(i);
                    spr.currentAni.locked = true;
                }
                spr.gameObject.name = string.Format("{0}-{1}", facing, i);
                sprs.Add(spr);
            }
            xNow+=2;
        }

		goParts.transform.Empty();

		SpriteController firstSprite = sprs[0];

		List<string> lst = new List<string>(){
			"Head(Hat)",
			"Head(Hair)",
			"Head(Skin)",
			"Body(Front)",
			"Body",
			"Body(Behind)",
			"Legs",
			"Cloak(Front)",
			"Cloak(Behind)"
		};
		// Each part name becomes a row with a checkbox and a depth field; the lambdas capture
		// part, so each row edits only its own part.
		lst.ForEach(part => {
			GameObject goPart = UIX.Add("Prefabs/Tests/UI/Part", false, goParts);
			Toggle toggle = goPart.GetComponentInChildren<Toggle>();
			toggle.onValueChanged.AddListener(value => {
				SetPartChecked(part, value);
			});
			goPart.GetComponentInChildren<TextMeshProUGUI>().text = part;
			// Find returns null if the first unit lacks this child, so every listed part must
			// exist under its Sprite object.
			Vector3 partPosition = firstSprite.transform.Find("Sprite/"+part).transform.localPosition;
			TMP_InputField input = goPart.GetComponentInChildren<TMP_InputField>();
			input.text = partPosition.z.ToString();
			input.onSubmit.AddListener(value => {
				SetPartZ(part, value);
				// Refocuses the field after submit so that several values can be tried in a row.
				input.ActivateInputField();
			});
		});

		UIX.SetLoading(null);
	}

	private void SetPartZ (string part, string dsvalue) {
		float value = dsvalue.ToFloat(0);
		sprs.ForEach(spr=> {
			// Units with no current animation, or whose animation lacks this part, are skipped.
			SpritePart sp = spr.currentAni?.parts.Find(x=>x.namePart==part);
			if (sp == null) {
				return;
			}
			sp.LockZ(value);
		});
	}

	/// <summary>
	/// Both branches pass the checkbox state to TogglePart on every unit.
	/// </summary>
	private void SetPartChecked (string part, bool value) {
		if (value) {
			sprs.ForEach(spr=> {
				spr.TogglePart(part, true);
			});
		}
		else {
			sprs.ForEach(spr=> {
				spr.TogglePart(part, false);
			});
		}
	}

    private SpriteController NewSprite (Vector3Int coord) {

		GridController ctrl = GridController.Get();

		DBPlayer sChar = GetCore();

		// NEW UnitSprite
		SpriteController spr = UIX.Add("Prefabs/Characters/OutfitUnit", false, ctrl.gameObject).GetComponent<SpriteController>();
		// Each unit is built from its own DBPlayer returned by GetCore.
		spr.SetupOutfitUnit(sChar, null);
		spr.SetByCell(coord, true);
		// Every unit wears the same chest outfit, built from its resource code.
		DefOutfit chestOutfit = new DefOutfit(){code="Outfits/Gender/Body/Beach"};
        spr.SetOutfitChest(new OutfitItem(chestOutfit));
        return spr;
    }

	private void Update () {
	}

}
