/*
 * Shows a language picker with a background on the splash trigger, only while no language is set.
 * Each button applies its language through the splash controller and closes the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutxLanguage : TutorialStep
{
	[SerializeField] private Button btnPtBR;
	[SerializeField] private Button btnEnUS;

	private void Start()
	{
		closeTrigger = TutxTrigger.TX_LANGUAGE_DONE;

		btnPtBR.onClick.AddListener(delegate
		{
			ClickLanguage(Language.pt_BR);
		});

		btnEnUS.onClick.AddListener(delegate
		{
			ClickLanguage(Language.en_US);
		});
	}

	internal override bool CheckEvent(TutxTrigger ev)
	{
		if (displayed)
		{
			return false;
		}

		if (ev != TutxTrigger.GAME_SPLASH)
		{
			return false;
		}

		if (GameData.language == Language.NONE)
		{
			OpenTx(true);
		}
		return displayed;
	}

	private void ClickLanguage(Language lg)
	{
		Debug.Log("CLICK LANGUAGE " + lg);
		SplashController.Get().ClickSetLanguage(lg);
		CanvasController.Tutorial().CloseCurrentTutorial();
	}
}
