/*
 * Runs the character creator screen. Four switches (body type, hair style, hair color, hair shade)
 * and three buttons (turn back, turn forward, random) drive a child SpriteController. A switch
 * change or a turn runs UpdateSprite, which rebuilds the sprite, sets the facing and idle pose,
 * then shifts goParts by an offset chosen by body type and facing. Awake also stores the instance
 * for the static Get.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class SpriteCreator : MonoBehaviour
{
	private SpriteController sprCtrl;

	[SerializeField]
	public CreatorSwitch swBodyType;

	[SerializeField]
	public CreatorSwitch swHairStyle;

	[SerializeField]
	public CreatorSwitch swHairColor;

	[SerializeField]
	public CreatorSwitch swHairShade;

	[SerializeField]
	private Button btnTurnPrev;

	[SerializeField]
	private Button btnTurnNext;

	[SerializeField]
	private Button btnRandom;

	[SerializeField]
	private GameObject goParts;

	[SerializeField]
	private GameObject goShadowMale;

	[SerializeField]
	private GameObject goShadowFemale;

	[SerializeField]
	private Vector3 partsPositionAdd = Vector3.zero;

	/// <summary>
	/// This is captured in Awake before any offset is applied, so FixPositioning always adds to the
	/// untouched base and offsets never pile up.
	/// </summary>
	private Vector3 partsPosition;

	public float aniDelay;

	public float aniTick = 1f;

	public string forceFacing = "";

	private List<string> facings = new List<string> { "FL", "BL", "BR", "FR" };

	private static SpriteCreator _this;

	public static SpriteCreator Get()
	{
		return _this;
	}

	private void Start()
	{
		FixPositioning();
	}

	private void Awake()
	{
		partsPosition = goParts.transform.localPosition;

		_this = this;
		sprCtrl = transform.GetComponentInChildren<SpriteController>();

		swBodyType.swvalue.OnChange(UpdateSprite);
		swHairStyle.swvalue.OnChange(UpdateSprite);
		swHairColor.swvalue.OnChange(UpdateSprite);
		swHairShade.swvalue.OnChange(UpdateSprite);

		// The handlers are registered before Randomize runs, so the random values can reach
		// UpdateSprite.
		btnRandom.onClick.AddListener(Randomize);
		btnTurnPrev.onClick.AddListener(GoPrevTurn);
		btnTurnNext.onClick.AddListener(GoNextTurn);

		Randomize();
	}

	/// <summary>
	/// Keyed first by body-type switch value, then by facing. FixPositioning indexes both directly,
	/// so a body type other than 1 or 2, or a facing outside the four, throws.
	/// </summary>
	Dictionary<int, Dictionary<string, Vector3>> addings = new Dictionary<int, Dictionary<string, Vector3>>
	{
		{
			1,
			new Dictionary<string, Vector3>
			{
				{
					"FL",
					new Vector3(-0.85f, -1.75f, 0)
				},
				{
					"BL",
					new Vector3(-6f, -1.75f, 0)
				},
				{
					"BR",
					new Vector3(1.7f, -1.75f, 0)
				},
				{
					"FR",
					new Vector3(-4.7f, -1.75f, 0)
				}
			}
		},
		{
			2,
			new Dictionary<string, Vector3>
			{
				{
					"FL",
					new Vector3(0f, 0, 0)
				},
				{
					"BL",
					new Vector3(-4.2f, 0, 0)
				},
				{
					"BR",
					new Vector3(7.7f, 0, 0)
				},
				{
					"FR",
					new Vector3(2.63f, 0, 0)
				}
			}
		}
	};

	private void Randomize()
	{
		swBodyType.Randomize();
		swHairStyle.Randomize();
		swHairColor.Randomize();
		swHairShade.Randomize();
	}

	public void SetValues(int body, int hair_style, int hair_color, int hair_shade)
	{
		swBodyType.value = body;
		swHairStyle.value = hair_style;
		swHairColor.value = hair_color;
		swHairShade.value = hair_shade;
	}

	/// <summary>
	/// Rotates left: [FL,BL,BR,FR] becomes [BL,BR,FR,FL], so BL is shown.
	/// </summary>
	private void GoPrevTurn()
	{
		string facing = facings[0];
		facings.Remove(facing);
		facings.Add(facing);
		UpdateSprite();
	}

	/// <summary>
	/// Rotates right: [FL,BL,BR,FR] becomes [FR,FL,BL,BR], so FR is shown.
	/// </summary>
	private void GoNextTurn()
	{
		string facing = facings[facings.Count - 1];
		facings.Remove(facing);
		facings.Insert(0, facing);
		UpdateSprite();
	}

	private void UpdateSprite()
	{
		// The current animation's part positions are reset before the sprite is rebuilt.
		sprCtrl?.currentAni?.parts.ForEach(delegate (SpritePart spr)
		{
			spr.ResetPosition();
		});
		sprCtrl.SetupCreator(swBodyType.value, swHairStyle.value, swHairColor.value, swHairShade.value);
		// A non-empty forceFacing overrides the rotation list.
		sprCtrl.SetFacing((forceFacing != "") ? forceFacing : facings[0], false);
		sprCtrl.SetIdle(true);
		FixPositioning();
	}

	private void FixPositioning()
	{
		int body_type = swBodyType.value;
		// This reads the facing back from the controller, so a forced facing picks its own offset.
		goParts.transform.localPosition = partsPosition + addings[body_type][sprCtrl.facing];
	}
}
