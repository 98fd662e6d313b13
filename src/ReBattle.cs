/*
 * On start, calls Console.Clear and then loads the Scenes/Battle scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReBattle : MonoBehaviour {
	void Start() {
		Console.Clear();
		SceneManager.LoadScene("Scenes/Battle");
	}
}
