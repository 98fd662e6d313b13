/*
 * Shows a one-time notice per application version, opened on the splash or when the language step
 * finishes. It is skipped if the notice was already acknowledged for this version, or in the
 * editor when auto-connect is on. OK records the acknowledgement and closes the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutxGamingState : TutorialStep
{
	[SerializeField] private Button btnOk;

	private void Start()
	{
		closeTrigger = TutxTrigger.TX_GAME_STATE_DONE;
		btnOk.onClick.AddListener(OnOk);
	}

	internal override bool CheckEvent(TutxTrigger ev)
	{
		if (displayed)
		{
			return false;
		}

		if (GameData.GetBool(DataPrefix.GAMESTATE, Application.version))
		{
			return false;
		}

		if (Application.isEditor && GameData.GetBool(DataPrefix.CONNECTION, "auto"))
		{
			return false;
		}

		if (ev == TutxTrigger.GAME_SPLASH)
		{
			OpenTx(false);
		}

		if (ev == TutxTrigger.TX_LANGUAGE_DONE)
		{
			OpenTx(false);
		}
		return displayed;
	}

	private void OnOk()
	{
		GameData.SetBool(DataPrefix.GAMESTATE, Application.version, true);
		CanvasController.Tutorial().CloseCurrentTutorial(true);
	}
}
