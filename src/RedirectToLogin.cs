/*
 * Loads the Login scene as soon as this component awakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RedirectToLogin : MonoBehaviour {
    public void Awake() {
        SceneManager.LoadScene("Scenes/Login");
    }
}
