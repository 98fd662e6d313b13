/*
 * Lets the player choose between two directional layouts after a map loads, shown only while the
 * default mode is set. Each side shows a running character and W, A, S, D key images. Until a key
 * is pressed the W key blinks; after that, held keys light up and both characters face where the
 * last held key points in that side's table. Picking a side stores it as the directional mode and
 * closes the step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TutxWasdChoice : TutorialStep
{
	[SerializeField] private GameObject go1;
	[SerializeField] private GameObject go2;
	
	private SideData side1;
	private SideData side2;

	/// <summary>
	/// Each entry in facings2 is the one before facings1's in the cycle BL, FL, FR, BR, so the same
	/// key faces the two characters differently.
	/// </summary>
	private Dictionary<KeyCode, string> facings1 = new Dictionary<KeyCode, string>
	{
		{ KeyCode.W, "BL" }, { KeyCode.A, "FL" }, { KeyCode.S, "FR" }, { KeyCode.D, "BR" },
	};
	private Dictionary<KeyCode, string> facings2 = new Dictionary<KeyCode, string>
	{
		{ KeyCode.W, "BR" }, { KeyCode.A, "BL" }, { KeyCode.S, "FL" }, { KeyCode.D, "FR" },
	};

	private bool anyPressed = false;
	private readonly List<KeyCode> keysPressed = new List<KeyCode>();
	private bool fakePressed;
	private float dtUpdateW;
	private float dtUpdateWTick = .3f;

	private void Awake()
	{
		side1 = new SideData();
		AwakeSide(side1, go1, 1);
		side2 = new SideData();
		AwakeSide(side2, go2, 2);

		// Set here so that OpenTx enables the tutorial WASD controls mode and CloseTx unsets it.
		ctrlMode = ControlsMode.TUTO_WASD;

		SetupActions();
	}

	private void Start()
	{
		closeTrigger = TutxTrigger.TX_WASD_CHOICE_DONE;

		var dbRaw = new DBPlayer
		{
			body = 1,
			hair_color = 20,
			hair_style = 1,
			hair_shade = 1
		};
		var stats = new Player.StatsData();

		side1.sprCtrl.SetupOutfitUnit(dbRaw, stats);
		side1.sprCtrl.SetFacing("BL", true);
		side1.sprCtrl.SetRunning();

		side2.sprCtrl.SetupOutfitUnit(dbRaw, stats);
		side2.sprCtrl.SetFacing("BR", true);
		side2.sprCtrl.SetRunning();
	}

	private void AwakeSide(SideData side, GameObject go, int option)
	{
		side.sprCtrl = go.GetComponentInChildren<SpriteController>();
		side.imgW = go.transform.Find("WASD/W").GetComponent<Image>();
		side.imgA = go.transform.Find("WASD/A").GetComponent<Image>();
		side.imgS = go.transform.Find("WASD/S").GetComponent<Image>();
		side.imgD = go.transform.Find("WASD/D").GetComponent<Image>();
		side.btnPick = go.transform.Find("BtnPick").GetComponent<Button>();

		side.btnPick.onClick.AddListener(delegate
		{
			// The side number 1 or 2 is cast straight to ControlDirectional in SetOption.
			SetOption(option);
		});
	}

	private async void SetupActions()
	{
		// Waits until the controls exist; the handlers are attached once and never removed here.
		var controls = await Controls.GetWait();
		ActionsInput.TutoWASDActions wasdActions = controls.actionsInput.TutoWASD;

		wasdActions.W.performed += delegate
		{
			SetKeyPress(KeyCode.W);
		};
		wasdActions.W.canceled += delegate
		{
			KeyRelease(KeyCode.W);
		};
		wasdActions.A.performed += delegate
		{
			SetKeyPress(KeyCode.A);
		};
		wasdActions.A.canceled += delegate
		{
			KeyRelease(KeyCode.A);
		};
		wasdActions.S.performed += delegate
		{
			SetKeyPress(KeyCode.S);
		};
		wasdActions.S.canceled += delegate
		{
			KeyRelease(KeyCode.S);
		};
		wasdActions.D.performed += delegate
		{
			SetKeyPress(KeyCode.D);
		};
		wasdActions.D.canceled += delegate
		{
			KeyRelease(KeyCode.D);
		};
	}


	internal override bool CheckEvent(TutxTrigger ev)
	{
		if (CanvasController.Tutorial().visible)
		{
			return false;
		}

		if (displayed)
		{
			return false;
		}

		if (ev == TutxTrigger.MAP_LOADED)
		{
			if (SettingsController.directionalMode == ControlDirectional.DEFAULT)
			{
				OpenTx();
			}
		}

		return displayed;
	}

	private void SetKeyPress(KeyCode key)
	{
		// Repeats are ignored, so each key appears once in press order, and the last entry drives
		// facing.
		if (keysPressed.Contains(key))
		{
			return;
		}
		keysPressed.Add(key);
		anyPressed = true;
	}

	private void KeyRelease(KeyCode key)
	{
		if (!keysPressed.Contains(key))
		{
			return;
		}
		keysPressed.Remove(key);
	}

	private void SetOption(int option)
	{
		Debug.Log("SET OPTION " + option);
		SettingsController.directionalMode = (ControlDirectional)option;
		CanvasController.Tutorial().CloseCurrentTutorial(true);
	}

	private void UpdatePress()
	{
		SetKeyState("w", side1.imgW, side2.imgW, keysPressed.Contains(KeyCode.W));
		SetKeyState("a", side1.imgA, side2.imgA, keysPressed.Contains(KeyCode.A));
		SetKeyState("s", side1.imgS, side2.imgS, keysPressed.Contains(KeyCode.S));
		SetKeyState("d", side1.imgD, side2.imgD, keysPressed.Contains(KeyCode.D));
		if (keysPressed.Count > 0)
		{
			// The most recently pressed held key wins. Holding W and then pressing D faces BR on
			// side 1 and FR on side 2; releasing D returns both to W's facings.
			var key = keysPressed[keysPressed.Count - 1];
			side1.sprCtrl.SetFacing(facings1[key]);
			side1.sprCtrl.SetRunning();

			side2.sprCtrl.SetFacing(facings2[key]);
			side2.sprCtrl.SetRunning();
		}
		else
		{
			side1.sprCtrl.SetIdle();
			side2.sprCtrl.SetIdle();
		}

	}

	private void SetKeyState(string key, Image img1, Image img2, bool pressed)
	{
		img1.sprite = UIX.LoadSprite("UI/Icons/Keyboard/key_" + key + (pressed ? "_pressed" : ""));
		img2.sprite = UIX.LoadSprite("UI/Icons/Keyboard/key_" + key + (pressed ? "_pressed" : ""));
	}

	private void UpdateFakePress()
	{
		dtUpdateW += Time.deltaTime;
		// Toggles once per 0.3 s of accumulated time, so a 0.7 s frame toggles twice and keeps 0.1
		// s.
		while (dtUpdateW > dtUpdateWTick)
		{
			dtUpdateW -= dtUpdateWTick;
			fakePressed = !fakePressed;
			var sprite = UIX.LoadSprite("UI/Icons/Keyboard/key_w" + (fakePressed ? "_pressed" : ""));
			side1.imgW.sprite = sprite;
			side2.imgW.sprite = sprite;
		}
	}

	public override void Update()
	{
		base.Update();
		// Once any key is pressed, anyPressed stays true and the blink never resumes.
		if (anyPressed)
		{
			UpdatePress();
			return;
		}

		UpdateFakePress();
	}
}

/// <summary>
/// Holds the UI references for one layout option, filled by AwakeSide from fixed child paths.
/// </summary>
public class SideData
{
	public SpriteController sprCtrl;
	public Image imgW;
	public Image imgA;
	public Image imgS;
	public Image imgD;
	public Button btnPick;
}
