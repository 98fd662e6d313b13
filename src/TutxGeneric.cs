/*
 * A configurable tutorial step opens when one of its listed triggers fires. No other tutorial may
 * be showing, the battle rule must allow it, and the stored seen version must be older than the
 * step's version. Opening marks the step displayed at once, waits an optional delay, then retries
 * building the box around its reference object before showing it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class TutxGeneric : TutorialStep
{
	[SerializeField] private TutxTrigger _closeTrigger;
	[SerializeField] private List<TutxTrigger> displayTriggers = new List<TutxTrigger>();
	[SerializeField] public bool hideAllTooltipsBefore = true;
	[SerializeField] public string pathObjectReference;
	[SerializeField] public bool pathIsAbsolute;
	[SerializeField] private ControlsMode _ctrlMode;
	[SerializeField] public bool showOverlay;
	[SerializeField] public bool showBackground;
	[SerializeField] private int delayDisplay;
	private bool running = true;

	private bool debug;

	private void OnDestroy()
	{
		running = false;
	}

	private void Log(string text)
	{
		if (debug)
		{
			Debug.Log("[" + gameObject.name + "] " + text);
		}
	}

	internal override bool AlreadyDone(out TutxDoneFor reason)
	{
		Log("AlreadyDone()");
		if (displayed)
		{
			reason = TutxDoneFor.DISPLAYED;
			return true;
		}

		Version tuto_version = Client.GetVersionFrom(versionAdded);
		Version known_version = null;
		try
		{
			// A missing or malformed stored value leaves known_version null, so the step counts as
			// not done.
			known_version = new Version(GameData.GetString(DataPrefix.TUTORIAL, tutoCode));
		}
		catch (Exception) { }
		Log("known_version is " + known_version);
		Log("tuto_version is " + tuto_version);

		// Example: a stored 1.2.0 with a step version of 1.1.0 counts as done, while a stored
		// 1.0.0 does not.
		if (known_version != null && known_version >= tuto_version)
		{
			GameData.SetString(DataPrefix.TUTORIAL, tutoCode, known_version + "");
			reason = TutxDoneFor.KNOWN_VERSION;
			return true;
		}

		reason = TutxDoneFor.NONE;
		return false;
	}

	internal override bool CheckEvent(TutxTrigger ev)
	{
		Log(string.Format("CheckEvent({0})", ev));

		if (CanvasController.Tutorial().visible)
		{
			Log("another tutorial is visible, return false");
			return false;
		}

		if (!displayTriggers.Contains(ev))
		{
			Log("displaytriggers does NOT contain event. return false");
			return false;
		}

		if (!canTriggerInBattle)
		{
			var battleCon = BattleController.Get();
			if (battleCon != null)
			{
				Log($"{tutoCode} triggered but it cant trigger in battle (and we're in battle)");
				return false;
			}
		}

		var alreadyDone = AlreadyDone(out TutxDoneFor reason);
		Log($"already done? {alreadyDone}({reason})");
		if (alreadyDone)
		{
			return false;
		}

		Log("opening tutorial!");

		closeTrigger = _closeTrigger;
		ctrlMode = _ctrlMode;
		OpenGeneric();
		return displayed;
	}

	public async Task<bool> RunBoxLogic(bool checkPlaying)
	{
		int maxwait = 10;
		// Retries every 250 ms, up to 10 times (about 2.5 s), while the reference is missing, the
		// object is alive and, when checkPlaying is set, the game is playing.
		while (!CreateAround(pathObjectReference, pathIsAbsolute) && (!checkPlaying || Application.isPlaying) && running && maxwait > 0)
		{
			await Task.Delay(250);
			maxwait--;
		}

		// When maxwait reaches 0 the reference never appeared, and in a debug build the
		// application quits.
		if (maxwait == 0)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				Debug.Log(tutoCode + ".await failed to find ref");
				Application.Quit();
			}
			return false;
		}

		if (tBox != null)
		{
			tBox.PositionTexts();
		}
		return true;
	}

	private async void OpenGeneric()
	{
		// Marked displayed before the delay so that CheckEvent and AlreadyDone treat the step as
		// shown during the wait.
		displayed = true;
		if (delayDisplay != 0)
		{
			await Task.Delay(delayDisplay);
		}

		bool fineToOpen = await RunBoxLogic(true);
		if (!running || !fineToOpen)
		{
			return;
		}

		OpenTx(showBackground, showOverlay);
	}
}
