// Engine stand-in: SceneManager; the scene is replaced at the end of the frame (see SceneLoader).
namespace UnityEngine.SceneManagement {

public static class SceneManager {
    public static void LoadScene(string sceneName) => EngineRunner.pendingScene = sceneName;
}

}
