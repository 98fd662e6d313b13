/*
 * Plays the configured UI sound when a panel opens or closes; the defaults PANEL_OPEN and
 * PANEL_CLOSE can be changed per object.
 */
using UnityEngine;

public class OpenCloseSounds : MonoBehaviour {

	[SerializeField]
	private UISoundCode soundOpen = UISoundCode.PANEL_OPEN;

	[SerializeField]
	private UISoundCode soundClose = UISoundCode.PANEL_CLOSE;

	public void PlayOpen() {
		AudioController.Get().PlayUISound(soundOpen);
	}

	public void PlayClose() {
		AudioController.Get().PlayUISound(soundClose);
	}
}
