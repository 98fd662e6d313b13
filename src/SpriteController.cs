/*
 * Drives one grid-placed character sprite. It builds per-state frame animations out of sprite
 * parts: layered outfit parts for players, one sheet plus optional weapon sheets for units, and a
 * single frame for NPCs. A string state picks the current animation, which FixedUpdate advances.
 * Placement goes through GridController cells. SetByCell and SetTilemapCell snap straight to a
 * cell, while ExecMovement starts a timed interpolation that Update advances; when a step ends,
 * Update chains the next path, auto-move or tile-move step. Entering or leaving water blends the
 * _PrOut material value and the shadow offset over one step. A setup method must fill spritePath
 * and aniConfigs first, because an empty spritePath makes state changes and frame redraws return
 * early.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Object = UnityEngine.Object;

public class SpriteController : MonoBehaviour {

	/// <summary>
	/// When false, UpdateSprite returns before touching any part, so animation time still advances
	/// but the parts keep their last drawn frame.
	/// </summary>
	[SerializeField]	private bool updatesEnabled = true;

	public string type =""; 
	public GameObject goSprite; 
	[SerializeField]	public GameObject goWaterMask; 
	
	[SerializeField]	public SpriteRenderer renderVFXback; 
	[SerializeField]	public SpriteRenderer renderVFXfront; 
	[SerializeField]	public SortingGroup sortingGroup; 

	[SerializeField]	public int addxtest = 0; 

	/// <summary>
	/// Z offsets added by GetPosition by the sign of the cell z. A water cell at z 0 is placed at z
	/// -1, giving -1 + -0.5 = -1.5; a land cell at z 0 gives 0.85.
	/// </summary>
	[SerializeField]		private float zFixInLand = 0.85f; 
	[SerializeField]		private float zFixInWater = -0.5f; 
	/// <summary>
	/// Endpoints of the shadow z offset that SetPrOutWater interpolates with 1 - prOut: prOut 1
	/// (land) gives -0.18 and prOut 0 (water) gives 1.
	/// </summary>
	[SerializeField]		private float shadowInLand = -0.18f; 
	[SerializeField]		private float shadowInWater = 1f; 

	[SerializeField]	public SpriteShadow sprShadow; 

	/// <summary>
	/// The properties below only forward to these wrappers. _mnextCell holds the target of the step
	/// in progress, and mcell is replaced by it only when the step ends.
	/// </summary>
	public MutableVar<string> _facing = new MutableVar<string>("FL");
	public MutableVar<string> _state = new MutableVar<string>("");
	public MutableVar<bool> _flipx = new MutableVar<bool>(false);
	public MutableVar<int> _index = new MutableVar<int>(0);
	public MutableVar<MCell> _mcell = new MutableVar<MCell>();
	public MutableVar<MCell> _mnextCell = new MutableVar<MCell>();
	public MutableVar<Vector3> _position = new MutableVar<Vector3>();

	/// <summary>
	/// Milliseconds per one-cell step; GetDurationMove divides by 1000, so 500 means 0.5 s.
	/// SetInBattle overwrites it with battleMoveDelay.
	/// </summary>
	public float baseMoveDelay = 500f; 
	public float battleMoveDelay = 350f; 

	public string facing { get { return _facing.Get(); } set { _facing.Set(value); } }
	public string state { get { return _state.Get(); } set { _state.Set(value); } }
	public bool flipx { get { return _flipx.Get(); } set { _flipx.Set(value); } }
	public int index { get { return _index.Get(); } set { _index.Set(value); } }
	public MCell mcell { get { return _mcell.Get(); } set { _mcell.Set(value); } }

	public Vector3Int cell { get { return mcell.cell; } }

	/// <summary>
	/// While a step is running this reports the destination cell, because mcell is only committed
	/// by ProcessMovement on arrival; otherwise it reports the committed cell.
	/// </summary>
	public Vector3Int effectiveCell
	{
		get
		{
			if (isMoving && _mnextCell.Valued())
			{
				return _mnextCell.Get().cell;
			}
			return mcell.cell;
		}
	}

	/// <summary>
	/// The setter keeps _position and transform in step, but SetPosition may then shift
	/// transform.position again for overshow, so the two can differ.
	/// </summary>
	public Vector3 position
	{
		get { return _position.Get(); }
		set
		{
			_position.Set(value);
			transform.position = value;
		}
	}

	private bool isPlayer = false;
	private bool isMe = false;
	private DBPlayer playerCore; 
	private PlayerUnit pUnit;

	OutfitItem outfitHat;
	OutfitItem outfitFace; 
	OutfitItem outfitChest; 
	OutfitItem outfitLegs; 
	OutfitItem outfitBack;

	/// <summary>
	/// aniConfigs maps state names to animations; wpnConfigs keeps only the weapon sheets that
	/// actually loaded and is what GetWeapons reports.
	/// </summary>
	Dictionary<string, SpriteAnimation> aniConfigs = new Dictionary<string, SpriteAnimation>();
	Dictionary<string, SpriteAnimation> wpnConfigs = new Dictionary<string, SpriteAnimation>();

	public SpriteAnimation currentAni = null; 
	/// <summary>
	/// Added to the animation row in UpdateSprite. ApplyFlip sets it to 1 only when tryNextRow is
	/// on and the facing is BR or BL, so back-facing sprites read the next sheet row.
	/// </summary>
	public int aniNextRow = 0; 
	private bool tryNextRow = false; 
	
	private Color spriteColor = Color.white;

	public int body = 0; 
	public int hairStyle = 0; 
	public int hairColor = 0; 
	public int hairShade = 0; 

	/// <summary>
	/// Per-part z values that LockZ applies by part name; cloakZ overrides the Cloak(Behind) value,
	/// keyed by the outfit name without "(Behind)".
	/// </summary>
	Dictionary<string, float> partZ = new Dictionary<string, float>();
	Dictionary<string, float> cloakZ = new Dictionary<string, float>(); 

	string nameLegs = "Legs1";
	string nameBody = "Adventurer";
	string nameHead = "Head1";
	string nameHeadColor = "black";
	string nameCloak = "Backpack1";

	public List<SpritePart> sprParts = new List<SpritePart>();
	private List<string> hiddenParts = new List<string>();
	private List<string> hiddenSpriteParts = new List<string>();

	private string spritePath = ""; 

	/// <summary>
	/// Run frame lists chosen by sprite path prefix. SetupBasicUnit tests every entry with
	/// StartsWith and the last match in enumeration order wins; unmatched units use the default
	/// sequence 0,1,2,1,0,3,4,3.
	/// </summary>
	Dictionary<string, int[]> customRunAnimation = new Dictionary<string, int[]> {
		{ "Humanoids/skeleton", new int[] {0,1,2,3,4,5 } },
		{ "Humanoids/harpy",	new int[] { 0,1,2,3,4,5,6 } },
		{ "Animals/bear",		new int[] { 0,1,2,3,4 } },
		{ "Animals/possum",		new int[] { 0,1,2,3,4 } },
		{ "Elementals/wisp",	new int[] { 0,1,2,3,4 } }
	};

	/// <summary>
	/// Column count for each weapon sheet; SetupWeaponAnimation loads
	/// "Sprites/&lt;path&gt;-&lt;weapon&gt;" as a sheet with this many columns and 2 rows.
	/// </summary>
	Dictionary<string, int> weaponAnimations = new Dictionary<string, int> {
		{ "bow", 8 },
		{ "sword", 6 },
		{ "staff", 12 },
		{ "spear", 10 },
		{ "dagger", 12 },
	};

	/// <summary>
	/// Used when the requested state has no animation. For example an NPC with only idle asked for
	/// "attack" resolves through charge to idle.
	/// </summary>
	Dictionary<string, string> stateFallback = new Dictionary<string, string>
	{
		{ "attack", "charge" },
		{ "charge", "idle" },
		{ "cast", "idle" } 
	};

	private SpriteVFX currentVFX = null;

	private Tilemap currentTilemap = null; 
	
	/// <summary>
	/// zFocus forces z to 200 in SetPosition. zOvershow pulls the transform toward the same cell's
	/// z 1 position. lastZovershow lets Update reapply the position once after the flag changes
	/// while standing still.
	/// </summary>
	private bool zFocus = false; 
	private bool zOvershow = false; 

	private bool lastZovershow = false; 
	
	/// <summary>
	/// Water blend state: wasInWater is the previous cell's water flag, and from/to are picked from
	/// min/max when it changes. prOut is the current value pushed as _PrOut, ending at 1 on land
	/// and 0 in water.
	/// </summary>
	private bool wasInWater = false; 
	private bool updatingShader = false; 
	private float minShader = 0f; 
	private float maxShader = 1f; 
	private float fromShader = 0f; 
	private float toShader = 1f; 

	private float dtShader = 0f;
	private float dtShaderDuration = 0.5f;
	private float prOut = 1f;

	// moving
	public bool isMoving = false; 
	public float dtBeginMove = 0f;
	public float dtDurationMove = 0;
	public Vector3 posBegin = new Vector3();
	public Vector3 posDelta = new Vector3();
	public Vector3 posDestination = new Vector3();
	public Vector3 posDestinationAdds = new Vector3();

	public Vector3 posBegin0 = new Vector3();
	public Vector3 posDelta0 = new Vector3();
	public Vector3 posDestination0 = new Vector3();
	public Vector3 posDestinationAdds0 = new Vector3();

	/// <summary>
	/// These decide what Update does right after a step ends: path moving pops the next queued
	/// cell, auto moving repeats autoDirection, and tile moving goes idle.
	/// </summary>
	public bool isAutoMoving = false; 
	public bool isPathMoving = false;
	public bool isTileMoving = false;
	List<Vector3Int> pathMoving = new List<Vector3Int>();
	bool pathMovingIgnoreChecks = false;

	Vector3Int autoDirection;
	Vector3Int pathMovingTarget;
	Action onPathEnded;

	/// <summary>
	/// Stays true until SetCell succeeds once; while true SetInWater shortens the blend to 0.001 s
	/// so the spawn cell's water look applies at once.
	/// </summary>
	private bool firstSetCell = true;

	private void Awake()
	{
		Setup();
	}

	/// <summary>
	/// Unregisters from the grid list and the world-space canvas before the optional 0.5 s fade, so
	/// the sprite is already out of both while it fades, then destroys the object.
	/// </summary>
	public async Task Despawn(bool fading = false)
	{
		GridController gc = GridController.Get(); 
		if (gc != null)
		{
			gc.sprCtrls.Remove(this); 
		}
		WorldSpaceController.RemoveEntry(this.gameObject);

		if (fading)
		{
			await FadeTo(0, 0.5f);
		}

		Destroy(this.gameObject);
	}

	/// <summary>
	/// Requires a child named "Sprite" when goSprite is not set in the inspector, since the
	/// lookup's gameObject is used directly.
	/// </summary>
	private void Setup()
	{
		if(goSprite == null)
		{
			//A bit dumb but neccessary cause players don't have serialized spritObject. (check spawnPlayer).
			goSprite = this.gameObject.transform.Find("Sprite").gameObject;
		}
	}

	/// <summary>
	/// Snaps to the topmost cell and forces idle before fading in, so the fade runs on the idle
	/// frame; the controller is added to GridController.sprCtrls last, and Despawn removes it
	/// again.
	/// </summary>
	public void SpawnAt(Vector3Int cell, bool fade, string facing = null)
	{
		SetByCell(cell, true);
		SetIdle(true);

		ShowFading(fade);

		if (facing != null)
		{
			SetFacing(facing);
		}

		GridController gc = GridController.Get();
		if (gc != null)
		{
			gc.sprCtrls.Add(this);
		}
	}

	/// <summary>
	/// Builds a transient Player holding only appearance fields and speed 250 (0.25 s per step),
	/// runs the layered outfit setup from it, then forces idle.
	/// </summary>
	public void SetupCreator(int body, int hairStyle, int hairColor, int hairShade)
	{
		Player player = new Player { 
			core = new DBPlayer {
				body = body,
				hair_style = hairStyle,
				hair_color = hairColor,
				hair_shade = hairShade
			},
			stats = new Player.StatsData { speed = 250 }
		};

		SetupOutfitUnit(player.core, player.stats);
		 
		SetIdle(true);
	}

	/// <summary>
	/// Pushes flipx to every part of the current animation and places the shadow for idle or
	/// non-idle; call it after facing changes, since SetFacing only does so when asked to redraw.
	/// </summary>
	void ApplyFlip()
	{
		// set NextRow (BR or BL)
		aniNextRow = tryNextRow && (facing == "BR" || facing == "BL") ? 1 : 0; 

		if (currentAni != null)
		{
			foreach (var part in currentAni.parts)
			{
				part.SetFlip(flipx);
			}
		}
		if (sprShadow != null)
		{
			sprShadow.SetPosition(state == "idle", facing);
		}
	}

	/// <summary>
	/// Animation time runs on the fixed step, scaled by gmSpeed only for the local player, then the
	/// frame is redrawn.
	/// </summary>
	private void TickSpriteAnimation() {

		float speedMulti = isMe ? MyPlayer.Get().gmSpeed : 1;

		if (currentAni == null) return;
		float dt = Time.fixedDeltaTime;
		currentAni.Update(dt * speedMulti);
		UpdateSprite();
	}

	/// <summary>
	/// Each part fades from its current alpha to the target, while the shadow fades to 0.5. The
	/// returned task is only a delay of the same length; it is not tied to the fades. Without an
	/// animation only the shadow fades.
	/// </summary>
	public Task FadeTo(float alpha, float duration)
	{
		foreach (var part in currentAni?.parts ?? new List<SpritePart>())
		{
			UIX.FadeFromTo(part.goPart, -1, alpha, duration);
		}
		sprShadow.Fade(-1, 0.5f, duration);
		return Task.Delay(TimeSpan.FromSeconds(duration));
	}

	/// <summary>
	/// The shadow goes to half the target alpha, so a 0 to 1 fade leaves it at 0.5.
	/// </summary>
	public Task FadeFromTo(float from, float to, float duration)
	{
		foreach (var part in currentAni?.parts ?? new List<SpritePart>())
		{
			UIX.FadeFromTo(part.goPart, from, to, duration);
		}
		sprShadow.Fade(from, to / 2, duration);
		return Task.Delay(TimeSpan.FromSeconds(duration));
	}

	/// <summary>
	/// The fading branch activates goSprite first so the 0.3 s fade from 0 is visible; the task is
	/// not awaited.
	/// </summary>
	public void ShowFading(bool fade)
	{
		if(fade)
		{
			goSprite.SetActive(true);
			FadeFromTo(0, 1, 0.3f); 
		}
		else
		{
			goSprite.Show();
		}
	}

	/// <summary>
	/// Only stored; UpdateSprite applies it to every visible part on the next redraw.
	/// </summary>
	public void SetColor(Color color)
	{
		spriteColor = color;
    }

	/// <summary>
	/// Draws column cols[index] of row row + aniNextRow for every shown part; hidden parts get
	/// alpha 0. Dead forces the extra row to 0. Example: idle row 2 facing BL with tryNextRow draws
	/// row 3, but dead stays on its own row.
	/// </summary>
	private void UpdateSprite()
	{
		if (spritePath == "") return; 
		if (!updatesEnabled) return; 

		int addy = aniNextRow; 
		if (state == "dead") addy = 0; 

		if (currentAni == null) return;
		index = currentAni.GetFrameIndex();
		foreach (var part in currentAni?.parts)
		{
			if (hiddenSpriteParts.Contains(part.namePart))
			{
				part.SetAlpha(0);
			}
			else
			{
				part.SetFrame(currentAni.row + addy, currentAni.cols[index]);
				part.AddColor(spriteColor);
				part.SetAlpha(1);
			}
			
		}
	}

	/// <summary>
	/// Builds eleven layered parts from the player core and locks their z. It then defines running
	/// (row 0, 8 looping frames), idle (row 2) and gather (row 4); back facings add one row.
	/// Equipment ids not found in Client.DB.outfit leave the base parts.
	/// </summary>
	public void SetupOutfitUnit(DBPlayer core, Player.StatsData stats = null, bool isMe = false)
	{
		tryNextRow = true;
		isPlayer = true;
		this.isMe = isMe;
		playerCore = core;
		if(stats != null)
		{
			baseMoveDelay = stats.speed;
		}
		
		UpdateName();
		body = core.body;
		sprShadow = gameObject.GetComponent<SpriteShadow>();
		sprShadow?.ConfigBody(); 

		hairStyle = core.hair_style;
		hairColor = core.hair_color;
		hairShade = core.hair_shade;

		// Body 1 selects the Male sheets and any other value Female; the same rule is repeated in
		// every outfit setter.
		string path = body == 1 ? "Male" : "Female";
		spritePath = "Outfits/" + path;
		sprParts.Clear();
		sprParts.Add(new SpritePartFull(this, "Legs", null, nameLegs));
		sprParts.Add(new SpritePartFull(this, "Body", null, nameBody, "Front"));
		sprParts.Add(new SpritePartFull(this, "Body", null, nameBody));
		sprParts.Add(new SpritePartFull(this, "Body", null, nameBody, "Behind"));
		sprParts.Add(new SpritePartFull(this, "Head", null, nameHead, "Skin"));
		sprParts.Add(new SpritePartFrame(this, "Head", "Hair", "Outfits/" + path + "/Hair/Haircuts_" + path + "_" + core.hair_style));
		sprParts.Add(new SpritePartFrame(this, "Head", "Face", ""));
		sprParts.Add(new SpritePartFrame(this, "Head", "Hat", ""));
		sprParts.Add(new SpritePartFrame(this, "Head", "Hat2", ""));
		sprParts.Add(new SpritePartFull(this, "Cloak", null, null, "Behind", -1, -1));
		sprParts.Add(new SpritePartFull(this, "Cloak", null, null, "Front", -1, -1));
		
		LockZ();

		aniConfigs.Clear();
		aniConfigs["running"] = new SpriteAnimation(sprParts, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 }, 0, true);
		aniConfigs["idle"] = new SpriteAnimation(sprParts, new int[] { 0 }, 2); 
		aniConfigs["gather"] = new SpriteAnimation(sprParts, new int[] { 0 }, 4); 

		DefOutfit outfitHat = core.hat_id != null ? Client.DB.outfit.Find(x => x.id == core.hat_id) : null;
		if (outfitHat != null)
		{
			SetOutfitHat(new OutfitItem(outfitHat));
		}

		DefOutfit outfitFace = core.face_id != null ? Client.DB.outfit.Find(x => x.id == core.face_id) : null;
		if (outfitFace != null)
		{
			SetOutfitFace(new OutfitItem(outfitFace));
		}

		DefOutfit outfitCloak = core.cloak_id != null ? Client.DB.outfit.Find(x => x.id == core.cloak_id) : null;
		if (outfitCloak != null)
		{
			SetOutfitBack(new OutfitItem(outfitCloak));
		}

		DefOutfit outfitChest = core.chest_id != null ? Client.DB.outfit.Find(x => x.id == core.chest_id) : null;
		if (outfitChest != null)
		{
			SetOutfitChest(new OutfitItem(outfitChest));
		}

		DefOutfit outfitLegs = core.legs_id != null ? Client.DB.outfit.Find(x => x.id == core.legs_id) : null;
		if (outfitLegs != null)
		{
			SetOutfitLegs(new OutfitItem(outfitLegs));
		}
	}

	/// <summary>
	/// Parts whose name has no partZ entry keep their current z.
	/// </summary>
	void LockZ()
	{
		sprParts.ForEach(part =>
		{
			string xpart = part.namePart; 
			if (!partZ.ContainsKey(xpart)) return; 
			float newz = partZ[xpart];
			if (xpart == "Cloak(Behind)")
			{
				string cloakTest = part.nameOutfit.Replace("(Behind)", "");
				if (cloakZ.ContainsKey(cloakTest))
				{
					newz = cloakZ[cloakTest];
				}
			}
			part.LockZ(newz); 
		});
	}

	/// <summary>
	/// Both hat slots are hidden first and hair is shown unless the new hat hides it, so passing
	/// null clears the hat and restores hair. Each slot is shown again only if the item has a code
	/// for it.
	/// </summary>
	public void SetOutfitHat(OutfitItem oItem)
	{
		outfitHat = oItem;
		TogglePart("Head(Hat)", false);
		TogglePart("Head(Hat2)", false);
		TogglePart("Head(Hair)", oItem == null || !oItem.core.hideHair);
		if (oItem == null) return;
		SetOutfitHeadX(oItem, 1);
		SetOutfitHeadX(oItem, 2);
	}

	/// <summary>
	/// Slot 1 reads "code" and "color", slot 2 reads "code2" and "color2". The old part of that
	/// name is replaced by a FRAME or FULL part, or a plain SpritePart for another mode. "Gender/"
	/// in the code becomes "Male/" or "Female/", e.g. "Gender/A" gives "Male/A".
	/// </summary>
	void SetOutfitHeadX(OutfitItem oItem, int headSlot)
	{
		string ext = headSlot == 1 ? "" : headSlot.ToString(); 

		string code = oItem.core.GetValue<string>("code" + ext);
		if (code == "" || code == null) return;

		string namePart = "Head(Hat" + ext + ")";
		TogglePart(namePart, true);

		string gender = body == 1 ? "Male" : "Female";
		string path = code.Replace("Gender/", gender + "/");
		sprParts.RemoveAll(x => x.namePart == namePart);


		SpritePart part = new SpritePart();

		if (oItem.core.sprite_mode == OutfitSpriteMode.FRAME)
		{
			part = new SpritePartFrame(this, "Head", "Hat" + ext, "");
		}
		if (oItem.core.sprite_mode == OutfitSpriteMode.FULL)
		{
			part = new SpritePartFull(this, "Head", null, "", "Hat" + ext);
		}
		sprParts.Add(part);
		part.SetPath(path);
		part.SetColor(oItem.core.GetValue<string>("color" + ext));
		LockZ();
	}

	/// <summary>
	/// Passing null leaves the face hidden. Otherwise the face part is rebuilt like a hat slot.
	/// With a hat equipped, face_ontop on playerCore puts the face at sort order 60 or 45, or at
	/// sibling index 12 or 10 when the part has no sorting group.
	/// </summary>
	public void SetOutfitFace(OutfitItem oItem)
	{
		outfitFace = oItem;

		string namePart = "Head(Face)";
		TogglePart(namePart, false);
		if (oItem == null) return;

		TogglePart(namePart, true);
		string gender = body == 1 ? "Male" : "Female";
		string path = oItem.core.code.Replace("Gender/", gender + "/");
		sprParts.RemoveAll(x => x.namePart == namePart);

		SpritePart part = new SpritePart();

		if (oItem.core.sprite_mode == OutfitSpriteMode.FRAME)
		{
			part = new SpritePartFrame(this, "Head", "Face", "");
		}
		if (oItem.core.sprite_mode == OutfitSpriteMode.FULL)
		{
			part = new SpritePartFull(this, "Head", null, "", "Face");
		}
		sprParts.Add(part);

		part.SetPath(path);
		LockZ();

		if(outfitHat != null)		// if hat just covered...
		{
			if (part.sortGroup != null)
			{
				part.sortGroup.sortingOrder = playerCore.face_ontop ? 60 : 45;
			}
			else
			{
				part.goPart.transform.SetSiblingIndex(playerCore.face_ontop ? 12 : 10);
			} 
		}
	}

	/// <summary>
	/// Rebuilds the face part from the stored item, which recomputes its order against the hat, and
	/// then redraws.
	/// </summary>
	public void RefreshOutfitFace()
	{
		SetOutfitFace(outfitFace);
		UpdateSprite();
	}

	/// <summary>
	/// The item must be non-null and the three Body parts must exist; the front and behind layers
	/// get the same path with "(Front)" and "(Behind)" appended.
	/// </summary>
	public void SetOutfitChest(OutfitItem oItem)
	{
		outfitChest = oItem;
		string gender = body == 1 ? "Male" : "Female";
		string path = oItem.core.code.Replace("Gender/", gender + "/");
		sprParts.Find(x => x.namePart == "Body(Front)").SetPath(path + "(Front)");
		sprParts.Find(x => x.namePart == "Body(Behind)").SetPath(path + "(Behind)");
		sprParts.Find(x => x.namePart == "Body").SetPath(path);
	}

	public void SetOutfitLegs(OutfitItem oItem)
	{
		outfitLegs = oItem;
		string gender = body == 1 ? "Male" : "Female";
		string path = oItem.core.code.Replace("Gender/", gender + "/");
		sprParts.Find(x => x.namePart == "Legs").SetPath(path);
	}

	/// <summary>
	/// Both cloak layers are hidden first, so null removes the cloak. Otherwise each Cloak part
	/// gets path plus its layer name in parentheses and the item color.
	/// </summary>
	public void SetOutfitBack(OutfitItem oItem)
	{
		outfitBack = oItem;
		TogglePart("Cloak(Behind)", false);
		TogglePart("Cloak(Front)", false);
		if (oItem == null) return;

		TogglePart("Cloak(Behind)", true);
		TogglePart("Cloak(Front)", true);
		string gender = body == 1 ? "Male" : "Female";
		string path = oItem.core.code.Replace("Gender/", gender + "/");
		sprParts.FindAll(x => x.namePart.StartsWith("Cloak")).ForEach(part =>
		{
			part.SetPath(path + "(" + part.nameLayer + ")");
			part.SetColor(oItem.core.color);
			sprParts.Add(part);
		});
		LockZ();
	}

	/// <summary>
	/// Hiding also resets the named part's position. The hidden-sprite list is then rebuilt for the
	/// current animation.
	/// </summary>
	public void TogglePart(string namePart, bool flag)
	{
		if (flag)
		{
			ShowPart(namePart);
		}
		else
		{
			SpritePart part = sprParts.Find(x => x.namePart == namePart);
			if (part != null) part.ResetPosition();
			HidePart(namePart);
		}
		UpdateHiddenSpriteParts();
	}

	/// <summary>
	/// A part counts as hidden when its name contains any hidden name. "Cloak" would match both
	/// cloak layers, while "Head(Hat)" does not match "Head(Hat2)". With no current animation
	/// nothing changes, and SetStateAnimated calls this again after each switch.
	/// </summary>
	private void UpdateHiddenSpriteParts()
	{
		if (currentAni == null) return;
		foreach (var spr in currentAni.parts) 
		{
			if(hiddenParts.Find(part => spr.namePart.Contains(part)) == null)
			{
				ShowSpritePart(spr.namePart);
			}
			else
			{
				HideSpritePart(spr.namePart);
			}
		}
	}

	/// <summary>
	/// HidePart and ShowPart keep hiddenParts free of duplicates; the sprite-part pair below does
	/// the same for hiddenSpriteParts.
	/// </summary>
	void HidePart(string part)
	{ 
		if (hiddenParts.Contains(part)) return;
		hiddenParts.Add(part);
	}
	void ShowPart(string namePart)
	 {
		if (!hiddenParts.Contains(namePart)) return;
		hiddenParts.Remove(namePart);
	}
	void HideSpritePart(string part)
	{
		if (hiddenSpriteParts.Contains(part)) return;
		hiddenSpriteParts.Add(part);
	}

	void ShowSpritePart(string part)
	{
		if (!hiddenSpriteParts.Contains(part)) return;
		hiddenSpriteParts.Remove(part);
	}

	/// <summary>
	/// Without a player core the name is empty, which only removes any existing name entry.
	/// </summary>
	public void UpdateName()
	{
		SetCustomName(playerCore?.name ?? "");
	}

	/// <summary>
	/// Runs as async void, so callers cannot await it. The old name entry is removed before a click
	/// handler is placed 0.4 above the sprite: right click opens the player menu, left click
	/// interacts with this cell. When the own-name setting is off for the local player, the handler
	/// stays but the label is skipped.
	/// </summary>
	public async void SetCustomName(string name)
	{
		await WorldSpaceController.RemoveEntry(this.gameObject, CanvasObjectType.NAME);
		if (name == null || name == "") return; 
		CanvasSpriteHandler handler = WorldSpaceController.AddHandler(goSprite);
		if (handler == null) return;
		handler.offset = new Vector3(0f, 0.4f, 0f);
		CompletePointer ptr = handler.pointer;
		ptr.SetOnRightClick(() => { MapController.Get().ShowPlayerRightClickMenu(playerCore); }); 
		ptr.SetOnClick(() => { MyPlayer.Get().TryInteractMCell(cell); });
		
		if (isMe)
		{
			if (SettingsController.GetSetting(BooleanSetting.SHOW_OWN_NAME) == false)
			{
				return; 
			}
		}

		WorldSpaceController.AddPlayerName(this.gameObject, name);
	}


	/// <summary>
	/// One 2 by 2 sheet with only an idle animation at column image_pos[0], row image_pos[1].
	/// tryNextRow is off, so facing never changes the row. The local list shadows the sprParts
	/// field, which keeps its old content.
	/// </summary>
	public void SetupNPC(string image_path, Vector2Int image_pos, bool image_flip) {

		spritePath = image_path;
		tryNextRow = false; 
		var sprParts = new List<SpritePart>
		{
			new SpritePartFull(this, "Body", "Sprites/" + spritePath, null, null, 2, 2)
		};
			
		aniConfigs.Clear();
		aniConfigs["idle"] = new SpriteAnimation(sprParts, new int[] { image_pos[0] }, image_pos[1]);
		flipx = image_flip;
		
	}

	/// <summary>
	/// pUnit is kept for ResumeState, which reads its alive and stun status.
	/// </summary>
	public void SetupPlayerUnit(PlayerUnit pUnit)
	{
		this.pUnit = pUnit;
		SetupBasicUnit(pUnit.image);
	}

	/// <summary>
	/// An empty path only renames the object to "fakesprite" and defines no animations. Otherwise
	/// the object takes the last path segment as its name. States use rows 0 (run, idle, stun), 2
	/// (damage, charge col 1, cast col 2) and 4 (dead). Weapon sheets and a generic attack sheet
	/// are added last.
	/// </summary>
	public void SetupBasicUnit(string spritePath)
	{
		this.spritePath = spritePath;
		tryNextRow = true;

		if(spritePath == "")
		{
			gameObject.name = "fakesprite"; 
			return; 
		}

		string[] pathParts = spritePath.Split('/');
		gameObject.name = pathParts[pathParts.Length - 1];
		UpdateName();

		var sprParts = new List<SpritePart>
		{  
			new SpritePartFull(this, "Body", "Sprites/" + spritePath) 
		};

		aniConfigs.Clear();
		int[] runFrames = new int[] { 0, 1, 2, 1, 0, 3, 4, 3 };
		foreach (var entry in customRunAnimation)
		{
			if (spritePath.StartsWith(entry.Key))
			{
				runFrames = entry.Value;
			}
		}

		aniConfigs["running"] = new SpriteAnimation(sprParts, runFrames, 0, true);
		aniConfigs["idle"] = new SpriteAnimation(sprParts, new int[] { 0 }, 0);
		aniConfigs["stun"] = new SpriteAnimation(sprParts, new int[] { 0 }, 0, false, 0.1f, TypeShake.STUN);
		aniConfigs["damage"] = new SpriteAnimation(sprParts, new int[] { 0 }, 2, true, 0.1f, TypeShake.DAMAGE);
		aniConfigs["charge"] = new SpriteAnimation(sprParts, new int[] { 1 }, 2);
		aniConfigs["cast"] = new SpriteAnimation(sprParts, new int[] { 2 }, 2, true, 0.1f, TypeShake.NONE, true);
		aniConfigs["dead"] = new SpriteAnimation(sprParts, new int[] { 0 }, 4);

		foreach (var entry in weaponAnimations)
		{
			SetupWeaponAnimation(spritePath, entry.Key, entry.Value);
		}

		// just generic no-weapon animation to attack
		SetupWeaponAnimation(spritePath, "attack", -1);
	}


	/// <summary>
	/// A negative ncols is derived from the loaded sprite count over the sheet's 2 rows, e.g. 12
	/// sprites give 6 columns. The animation is registered only when the sheet has frames, so a
	/// missing weapon sheet leaves the state to stateFallback.
	/// </summary>
	private void SetupWeaponAnimation(string spritePath, string weapon, int ncols)
	{
		string path = "Sprites/" + spritePath + "-" + weapon;

		if (ncols < 0)
		{
			Sprite[] spritesWeapon = Resources.LoadAll<Sprite>(path);
			if (spritesWeapon == null) return; 
			ncols = spritesWeapon.Length / 2;
		}
		var partWeapon = new SpritePartFull(this, "Body", path, null, null, ncols, 2);
		if (partWeapon.sheet.frames.Count > 0)
		{
			List<int> attackList = new List<int>();
			for (int i = 0; i < ncols; i++) attackList.Add(i);

			var sprWeaponAni = new SpriteAnimation(new List<SpritePart>
					{
						partWeapon
					}, attackList.ToArray(), 0);



			aniConfigs[weapon] = sprWeaponAni;
			wpnConfigs[weapon] = sprWeaponAni;
		}
	}

	/// <summary>
	/// Lists only weapon animations whose sheet loaded, including the generic "attack" when
	/// present.
	/// </summary>
	public List<string> GetWeapons()
	{
		List<string> list = new List<string>();
		foreach (var entry in wpnConfigs)
		{
			list.Add(entry.Key);
		}
		return list;
	}

	/// <summary>
	/// state is cleared first because SetStateAnimated refuses every change while the state is
	/// dead.
	/// </summary>
	public void UndoDeath()
	{
		if (state != "dead") return;
		state = ""; 
		SetStateAnimated("running");
	}

	public void MakeDeath()
	{
		SetStateAnimated("dead", true);
	}

	/// <summary>
	/// Dead blocks all changes, and cast blocks them unless ignoreCasting. The new code is stored
	/// in state before the lookup, so an unknown code with no fallback stays in state while
	/// currentAni keeps the old animation. A found animation restarts and its hidden parts are
	/// reapplied before drawing.
	/// </summary>
	public SpriteAnimation SetStateAnimated(string code, bool ignoreCasting = false)
	{
		if (spritePath == "") return currentAni; 
		if (state == "dead") return currentAni;
		if (state == "cast" && !ignoreCasting) return currentAni;
		state = code;

		if (aniConfigs.ContainsKey(state))
		{
			currentAni = aniConfigs[state];
			currentAni.Reset();
			UpdateHiddenSpriteParts();
			UpdateSprite();
		}
		else
		{
			Debug.Log("Failed to set state " + code + ". not found on configs."); 
			if (stateFallback.ContainsKey(state))
			{
				Debug.Log("trying fallback " + stateFallback[state] + "..."); 
				return SetStateAnimated(stateFallback[state], ignoreCasting); 
			}
			else
			{
				Debug.Log("and no fallback found."); 
			}
		}
		return currentAni; 
	}
	/// <summary>
	/// Without a unit it simply runs. Otherwise dead outranks stun, which outranks running, and the
	/// animation is switched only when the state differs, so an unchanged state is not restarted.
	/// </summary>
	public void ResumeState()
	{
		if (pUnit == null)
		{
			SetRunning();
			return; 
		}

		// check states...
		bool isAlive = pUnit.alive;
		bool isStun = pUnit.IsAffected("stun");

		string newState = "";
		if (newState == "" && !isAlive) newState = "dead";
		if (newState == "" & isStun) newState = "stun";
		if (newState == "") newState = "running"; 
		if (newState != state) SetStateAnimated(newState, true);

		ApplyFlip();
		UpdateSprite();
	}

	/// <summary>
	/// Running audio starts only for the local player and only on the switch into running; flip and
	/// frame are reapplied either way.
	/// </summary>
	public void SetRunning()
	{
		if (state == "dead") return; 
		
		if (state != "running")
		{
			if (isMe) AudioController.Get().StartRunning();

			SetStateAnimated("running", true);			
		}
		
		ApplyFlip(); 
		UpdateSprite();
	}

	/// <summary>
	/// Returns true only when the sprite was running and has been set idle.
	/// </summary>
	public bool StopRunning()
	{
		if (state == "running")
		{
			if (isMe) AudioController.Get().StopRunning();
			SetIdle();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the queued path and the moving and auto-moving flags, and forces idle.
	/// </summary>
	public void Stop()
	{
		SetIdle(true);
		pathMoving.Clear();
		isMoving = false;
		isAutoMoving = false;
	}

	/// <summary>
	/// force replays idle even when already idle, which SetFacing relies on through ResetState to
	/// redraw the new facing.
	/// </summary>
	public void SetIdle(bool force = false)
	{
		if (state == "idle" && !force) return; 
		SetStateAnimated("idle");
		ApplyFlip();
		UpdateSprite();
	}

	public void SetGathering()
	{
		if (state == "gather") return;
		SetStateAnimated("gather");
		ApplyFlip();
		UpdateSprite();
	}

	public void ToogleGathering()
	{
		if(state == "gather")
		{
			SetIdle();
		}
		else
		{
			SetGathering();
		}
	}

	private void ResetState()
	{
		if(state == "idle")
		{
			SetIdle(true);
		}
	}

	/// <summary>
	/// An empty facing uses the current one; the new VFX replaces currentVFX and draws on the front
	/// and back renderers.
	/// </summary>
	public SpriteVFX ShowVFX(string code, string flags, float vfx_delay = 0f, string facing = "")
	{
		if (facing == "")
		{
			facing = this.facing;
		}

		currentVFX = new SpriteVFX(code, flags, vfx_delay, facing);

		currentVFX.AddPart("f", renderVFXfront);
		currentVFX.AddPart("b", renderVFXback);

		return currentVFX;
	}

	/// <summary>
	/// Each fixed step adds to the timer. Once it exceeds tick, the frame index advances and the
	/// timer restarts; when the index passes max the VFX is removed and cleared.
	/// </summary>
	private void TickVFXAnimation()
	{
		if (currentVFX == null) return;
		currentVFX.timer += Time.fixedDeltaTime;

		if (currentVFX.timer > currentVFX.tick)
		{
			currentVFX.timer = 0; 
			currentVFX.index++; 
			if (currentVFX.index > currentVFX.max)
			{
				currentVFX.Remove();
				currentVFX = null;
				return; 
			}
			currentVFX.Update();
		}
	}

	/// <summary>
	/// Maps the angle to a facing in 90 degree bands: (225,315] FR, (135,225] FL, (45,135] BL, and
	/// everything else BR. inverted picks the opposite facing, so 180 gives FL or BR. A negative
	/// angle leaves the facing unchanged.
	/// </summary>
	public void SetFacingCell(Vector3Int target, bool inverted = false)
	{
		float angle = cell.AngleTo(target, true);
		if (angle < 0) return;

		if (angle > 225 && angle <= 315)
		{
			facing = inverted ? "BL" : "FR";
		}
		if (angle > 135 && angle <= 225)
		{
			facing = inverted ? "BR" : "FL";
		}
		if (angle > 045 && angle <= 135)
		{
			facing = inverted ? "FR" : "BL";
		}
		if (angle <= 045 || angle > 315)
		{
			facing = inverted ? "FL" : "BR";
		}
		SetFacing(facing);
	}

	/// <summary>
	/// Right facings (BR, FR) set flipx. The sprite is redrawn only when updateSprite is set, or
	/// when idle through ResetState.
	/// </summary>
	public void SetFacing(string newface, bool updateSprite = false)
	{ 
		if (newface == null) return;
		if (newface == "") return;
		
		facing = newface; 
		flipx = facing == "BR" || facing == "FR";

		ResetState();
		
		if (updateSprite)
		{
			ApplyFlip();
			UpdateSprite();
		}
	}

	/// <summary>
	/// Unlike SetFacing, there is no null or empty check and the idle animation is not restarted,
	/// but the flip and frame are always redrawn.
	/// </summary>
	public void SetFacingSimple(string newface)
	{
		facing = newface;
		flipx = facing == "BR" || facing == "FR";
		ApplyFlip();
		UpdateSprite();
	}

	/// <summary>
	/// The cell is first swapped for its water cell when GetWaterMcellIfNeeded says so. Water cells
	/// are positioned one z lower, and the move and auto-move flags are cleared because this is an
	/// instant placement.
	/// </summary>
	public void SetTilemapCell(Tilemap map, Vector3Int cell, bool fix = false)
	{
		GridController gc = GridController.Get(); 
		MCell mcell = gc.GetMCell(cell.x, cell.y);
		mcell = gc.GetWaterMcellIfNeeded(mcell);
		cell = mcell.cell;
		currentTilemap = map;

		SetCell(cell);

		Vector3Int posCell = cell; 
		if (mcell.IsWater()) posCell.z--;
		Vector3 newPosition = GetPosition(mcell.floor, posCell);

		SetPosition(newPosition, true);

		isMoving = false;
		isAutoMoving = false;
	}

	/// <summary>
	/// Looks up the topmost cell at z 0 for the 2D coordinate and places the sprite there through
	/// the 3D overload.
	/// </summary>
	public void SetByCell(Vector2Int cell)
	{
		GridController gc = GridController.Get();
		if (gc == null) return; 
		MCell mcell = gc.GetToppestMCell(new Vector3Int(cell.x, cell.y, 0), true);
		if (mcell != null)
		{
			SetByCell(mcell.cell);
		}
	}

	/// <summary>
	/// The cell z is taken from the floor tilemap's anchor. When placement throws for a player, it
	/// retries once at a random walkable cell with canRetry off, so a second failure cannot
	/// recurse.
	/// </summary>
	public void SetByCell(Vector3Int cell, bool setIdle = true, bool canRetry = true )
	{
		GridController gc = GridController.Get();
		if (gc == null) return;
		MCell mcell = gc.GetToppestMCell(cell, false);
		mcell = gc.GetWaterMcellIfNeeded(mcell);
		if (mcell == null)
		{
			Debug.LogError($"mcell {cell} is null. grid id={gc.map_id} have {gc.mcells.Count} cells");
			return; 
		}
		try
		{
			cell.z = Mathf.FloorToInt(mcell.floor.tileAnchor.z);
			
			SetTilemapCell(mcell.floor, cell, true);

			if (setIdle)
            {
                SetIdle();
            }
		}
		catch(Exception e)
		{
			Debug.LogError("SET BY CELL FAILED " + this.gameObject.name + " " + cell);
			Debug.LogError("mcell " + mcell);
			Debug.LogError("floor " + mcell?.floor);
			Debug.LogError("tileAnchor " + mcell?.floor?.tileAnchor);
			Debug.LogError(e);

			if(isPlayer & canRetry)
			{
				 
				MCell randomCell = gc.GetRandomWalkableCell(); 
				SetByCell(randomCell.cell, setIdle, false);
			}
		}
		
	}

	public string GetCellKey()
	{
		return cell.ToString();
	}

	public Tilemap GetMap()
	{
		return currentTilemap; 
	}

	/// <summary>
	/// Re-places the sprite at its cell and sets idle only when focus is turned off; a controller
	/// with no sprite path is hidden while focused.
	/// </summary>
	public void SetZFocus(bool flag)
	{
		zFocus = flag;

		SetByCell(cell, !flag); 

		if(zFocus && spritePath == "")
		{
			goSprite.SetActive(false);
		}
	}

	/// <summary>
	/// The sorting group goes to overshowZmultiplier times 2 while overshowing and back to 0
	/// otherwise; the sprite is then re-placed without changing its state.
	/// </summary>
	public void SetZOvershow(bool flag)
	{
		zOvershow = flag;

		if (sortingGroup != null)
		{
			sortingGroup.sortingOrder = zOvershow ?  GridController.overshowZmultiplier*2 : 0;
		}

		SetByCell(cell, false);
	}

	/// <summary>
	/// fix rounds x and y through RoundToNearestPixel with 256. For overshow only fixed positions
	/// are shifted toward the cell's z 1 position by overshowProgress, e.g. 0.5 lands halfway;
	/// _position keeps the unshifted value.
	/// </summary>
	public void SetPosition(Vector3 value, bool fix = false)
	{
		if (fix)
		{
			value = RoundPosition(value);
		}
		if (zFocus) value.z = 200; 
		position = value;
		if (zOvershow & fix)
		{
			Vector3Int overshowCell = new Vector3Int(this.cell.x, this.cell.y, 1);
			Vector3 overshowPosition = GetPosition(currentTilemap, overshowCell);
			Vector3 overshowOffset = (overshowPosition - value) * GridController.Get().overshowProgress;
			transform.position = value + overshowOffset;
		}
	}

	/// <summary>
	/// World x and y come from the tilemap, but z is the cell z plus the land or water offset, so
	/// depth sorting follows cell height.
	/// </summary>
	public Vector3 GetPosition(Tilemap tmap, Vector3Int cpos)
	{
		Vector3 newposition = tmap.CellToWorld(cpos);
		newposition.z = cpos.z; 
		if(cpos.z < 0)
		{
			newposition.z += zFixInWater;
		}
		else
		{
			newposition.z += zFixInLand;
		}
		
		return newposition;
	}

	private Vector3 RoundPosition(Vector3 position)
	{
		var gc = GridController.Get(); 
		position.x = gc.RoundToNearestPixel(position.x, 256 );
		position.y = gc.RoundToNearestPixel(position.y, 256 );
		return position;
	}

	/// <summary>
	/// A blend starts only when the water flag changes: entering water runs prOut from max to min,
	/// leaving runs back. It lasts one move step so it tracks the walk.
	/// </summary>
	private void SetInWater(bool inWaterNow)
	{
		bool wasInWaterBefore = wasInWater;
		if (wasInWaterBefore != inWaterNow)
		{
			if (inWaterNow)
            {
				fromShader = maxShader;
				toShader = minShader;
			}
			else
            {
				fromShader = minShader;
				toShader = maxShader;
			}
				
			dtShader = 0;
			dtShaderDuration = GetDurationMove();
			updatingShader = true; 
		}
		if (firstSetCell)
		{
			dtShaderDuration = 0.001f;
		}
		wasInWater = inWaterNow;
	}

	/// <summary>
	/// For players outside the editor neither the blend nor the material update runs. The blend is
	/// linear and clamped, e.g. halfway into water gives 1 + 0.5 × (0 − 1) = 0.5, and it stops once
	/// progress reaches 1.
	/// </summary>
	private void UpdateShader(float delta)
	{ 
		if (isPlayer && !Application.isEditor) return;

		if (updatingShader)
		{

			dtShader += delta;
			float prNow = dtShader / dtShaderDuration; 
			
			if (prNow > 1) prNow = 1;

			prOut = fromShader + prNow * (toShader - fromShader);
			if (prNow == 1) updatingShader = false;  
		}
		SetPrOutWater();
	}

	/// <summary>
	/// The shadow rises by 0.15 × (1 − prOut). _PrOut is written to the parts of every configured
	/// animation, not only the current one, so switching state keeps the blend.
	/// </summary>
	private void SetPrOutWater()
	{
		if (isPlayer && !Application.isEditor) return; 
		
		float prOutForShadow = 1 - prOut;
		if(sprShadow != null)sprShadow.SetAddYZ(prOutForShadow *0.15f, shadowInLand + prOutForShadow * (shadowInWater - shadowInLand));

		foreach (var entry in aniConfigs)
		{
			entry.Value?.parts.ForEach(sprPart => {
				sprPart.SetMaterialValue("_PrOut", prOut);
			});

			
		}
	}

	/// <summary>
	/// The direction is flattened to z 0, and KeepAutoMoving repeats it after each arrival. From
	/// (3,4) toward (4,4) it keeps stepping +1 in x until Stop clears the flag.
	/// </summary>
	public void AutoMoveTowards(Vector3Int cell)
	{
		isAutoMoving = true;
		autoDirection = cell - this.cell;
		autoDirection.z = 0; 

		ExecMovement(cell);
	}

	/// <summary>
	/// Checks in order: the cell exists, the height difference is at most 1, and it is walkable or
	/// a portal source. Props resources and interactable resources block, NPCs block, and monsters
	/// block unless the target is the cell being interacted with. The extra GetMCell argument is
	/// that same interaction flag.
	/// </summary>
	public bool CanMoveFromTo(Vector3Int coords, Vector3Int other, Vector3Int? ignoreInteract = null)
	{
		bool mightDoAction = (ignoreInteract != null && ignoreInteract == other);

		MCell target = GridController.Get().GetMCell(other.x, other.y, mightDoAction);

		if (target == null) return false;
		
		if(Math.Abs(coords.z - target.cell.z) > 1) return false; //3D maps!!!!!!!!!!!!!

		if (!target.walkable) // nao posso andar por cima de uma loja e entrar por ela 
		{
			Portal port = MapController.Get().portals?.Find(p => p.core.source_cell == target.cell);
			if (port == null) return false;
		}
		MapResource mres = MapController.Get().GetResourceAt(target.cell, false);
		if (mres != null)
		{
			if (mres.mcell.GetSpawnLayer() == "props") return false;
			if(MyPlayer.Get().CanInteractWith(mres))
            {
				return false; // if approached by walk, move interact with npcs
            }
		}

		// NPCS.....	
		NPC npc = MapController.Get().GetNPC(other);
		if(npc != null)
		{ 
			return false; 
		}

		if (mightDoAction) return true; 

		var monster = MapController.Get().monsters?.Find(m => m.sprCtrl.cell == target.cell);
		if (monster != null)
		{ 
			return false;
		}

		return true; 
	}

	/// <summary>
	/// targetCell stays zero on failure; on success it is the grid's cell at the offset, whose z
	/// may differ from coords.
	/// </summary>
	public bool CanMoveFromAdd(Vector3Int coords, int addx, int addy, out Vector3Int targetCell)
	{
		targetCell = Vector3Int.zero;
		Vector3Int other = new Vector3Int(coords.x + addx, coords.y + addy, coords.z);
		if (!CanMoveFromTo(coords, other)) return false;

		MCell target = GridController.Get().GetMCell(other.x, other.y);
		targetCell = target.cell;
		return true;
	}

	/// <summary>
	/// Moves a single step; Update sends the sprite to idle when that step ends.
	/// </summary>
	public void StartTileMoving(Vector3Int cell)
	{
		isTileMoving = true;
		ExecMovement(cell);
	}

	/// <summary>
	/// Takes the front cell off the queue. A cell that fails the checks is skipped by recursing to
	/// the next one rather than ending the path. An empty queue ends the path, runs the callback
	/// once and resets the ignore flag.
	/// </summary>
	public void StartPathMoving()
	{
		if(pathMoving.Count == 0)
		{
			isPathMoving = false;
			onPathEnded?.Invoke();
			onPathEnded = null;
			pathMovingIgnoreChecks = false;
			return; 
		}
		isPathMoving = true;
		var nextCell = pathMoving[0];
		pathMoving.Remove(nextCell);
        
		// new we need to re-check walkable and layer
		if(pathMovingIgnoreChecks || CanMoveFromTo(cell, nextCell, pathMovingTarget))
		{
			ExecMovement(nextCell);
		}
		else
		{
			StartPathMoving();
		}
	}

	private void StopTileMoving()
	{
		isTileMoving = false;
		SetIdle();
	}

	/// <summary>
	/// Waits for the current step; the next target keeps the current z, and ExecMovement resolves
	/// the actual cell.
	/// </summary>
	public void KeepAutoMoving()
	{
		if (isMoving) return; 
		Vector3Int autoTargetCell = cell + autoDirection; 
		ExecMovement(autoTargetCell);
	}

	/// <summary>
	/// Waits roughly one step duration per cell, then polls every 10 ms until the path flag drops;
	/// the callback argument is null, so a stored onPathEnded is kept.
	/// </summary>
	public async Task WaitExecPath(List<Vector3Int> path, bool ignoreChecks)
	{
		ExecPath(path, ignoreChecks, null);
		await Task.Delay(dtDurationMove.ToMs() * path.Count);
		while (isPathMoving)
		{
			await Task.Delay(10); 
		}
	}

	/// <summary>
	/// The list is stored by reference and consumed as steps run. When a path is already running,
	/// the new queue is picked up after the current step. A null callback keeps the previous one,
	/// and the target defaults to the last cell, or the current cell for an empty path.
	/// </summary>
	public void ExecPath(List<Vector3Int> path, bool ignoreChecks, Action callback, Vector3Int? target = null)
	{
		if(callback != null)
		{
			onPathEnded = callback;
		}
		pathMoving = path;
		pathMovingIgnoreChecks = ignoreChecks;
		pathMovingTarget = target ?? (path.Count > 0 ? path[path.Count-1] : cell); 
		if (!isPathMoving)
		{
			StartPathMoving();
		}
	}

	public void KeepPathMoving()
	{
		if (isMoving) return;
		StartPathMoving();
	}

	/// <summary>
	/// Starts one interpolated step; mcell is committed only on arrival, while _mnextCell and the
	/// water blend start now. NORMAL steps face the target and switch to running, and FORCED steps
	/// take half the duration. Ramps shift the delta 0.1 left, and water destinations sit one z
	/// lower.
	/// </summary>
	public void ExecMovement(Vector3Int cell, Tilemap tilemap = null, SpriteMovementType movementType = SpriteMovementType.NORMAL)
	{
		GridController gc = GridController.Get();
		if (gc == null) return;

		MCell mcell = gc.GetMCell(cell);
		mcell = gc.GetWaterMcellIfNeeded(mcell);
		
		if (mcell == null) return; 

		cell = mcell.cell;
	 
		isMoving = true;

		if (movementType == SpriteMovementType.NORMAL)
		{
			SetFacingCell(cell); // face tiles
		}

		if (tilemap == null)
        {
			tilemap = gc.GetTilemapByCell(cell);
		}
		 
		if (tilemap == null)
		{
			return;
		}
		 
		Vector3 mover = Vector3.zero;

		if(gc.IsRamp(tilemap, cell))
        {
			mover.x -= 0.1f;
        }
 
		currentTilemap = tilemap;
		_mnextCell.Set(mcell);
	
		SetInWater(mcell.IsWater()); 

		dtBeginMove = Time.time;
		dtDurationMove = GetDurationMove();
		if(movementType == SpriteMovementType.FORCED)
        {
			dtDurationMove *= 0.5f;
		}
		posBegin = position;

		Vector3Int dest = cell; 
		if (mcell.IsWater()) dest.z--;
		posDestination = GetPosition(dest);
		posDelta = posDestination - position + mover;

		if(movementType == SpriteMovementType.NORMAL)
        {
			SetRunning();
		}
		
	}
	
	public Vector3 GetPosition(Vector3Int cpos)
	{
		return GetPosition(currentTilemap, cpos);
	}

	/// <summary>
	/// Replaces the step time with the battle value.
	/// </summary>
	public void SetInBattle()
	{
		baseMoveDelay = battleMoveDelay;
	}

	/// <summary>
	/// Milliseconds to seconds, divided by gmSpeed for the local player: 500 with gmSpeed 2 gives
	/// 0.25 s.
	/// </summary>
	public float GetDurationMove()
	{
		// speed modifiers...
		float speedMulti = isMe ? MyPlayer.Get().gmSpeed : 1;
		return baseMoveDelay / speedMulti / 1000;
	}

	/// <summary>
	/// mcell is assigned before the check, so an unknown cell leaves it null and skips the water
	/// update and the firstSetCell reset.
	/// </summary>
	public void SetCell(Vector3Int cell)
	{
		mcell = GridController.Get().GetMCell(cell);
		if (mcell == null)
		{
			return; 
		}

		SetInWater(mcell.IsWater()); 
		firstSetCell = false; 
	}

	/// <summary>
	/// Progress is linear and capped at 1: a 0.5 s step gives 0.4 after 0.2 s. At 1 the sprite
	/// lands on the destination plus adds without pixel rounding, and the cell is committed.
	/// </summary>
	private void ProcessMovement()
	{
		float progress = Mathf.Min((Time.time - dtBeginMove) / dtDurationMove, 1);
		if (progress >= 1)
		{
			SetPosition(posDestination + posDestinationAdds);
			posDestinationAdds = Vector3.zero; 
			mcell = _mnextCell.Get(); 
			isMoving = false;
			return; 
		}
		var npos = (posBegin) + (posDelta) * progress;
		SetPosition(npos); 
	}

	/// <summary>
	/// The shader updates every frame. When a step finishes, path or auto moving starts the next
	/// step in the same frame so the walk has no idle gap; a tile move ends in idle instead.
	/// </summary>
	void Update()
	{
		float delta = Time.deltaTime;

		UpdateShader(delta); 

		if (isMoving)
		{
			ProcessMovement();
			if (isMoving)
			{
				return;
			}

			if (isPathMoving)
			{
				KeepPathMoving();
			}

			if (isAutoMoving)
			{
				KeepAutoMoving();
			}

			if (isTileMoving)
			{
				StopTileMoving();
				return;
			}
		}
		else
		{ 
			if(zOvershow != lastZovershow)
			{
				SetPosition(position, false);
				lastZovershow = zOvershow; 
			}
		}
		
	}

	/// <summary>
	/// Animation and VFX frames advance on the fixed timestep, matching the fixedDeltaTime both
	/// ticks use.
	/// </summary>
	void FixedUpdate() {
		TickSpriteAnimation();
		TickVFXAnimation();
	}
}
