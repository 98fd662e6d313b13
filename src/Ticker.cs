/*
 * Logs a fixed message on every frame while enabled.
 */
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Ticker : Singleton<Ticker> {
	private void Update() {
		UnityEngine.Debug.Log("Ticker.updating");
	}
}
