using UnityEngine;

public class WindowAspectLock : MonoBehaviour {
	// Target aspect ratio (16:9)
	const float TargetAspect = 16.0f / 9.0f;

	// Called before the first scene loads
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Init() {
		// The hook runs before the first scene and creates one persistent object holding this
		// component, surviving scene loads.
		GameObject watcher = new GameObject("WindowAspectLock");
		watcher.AddComponent<WindowAspectLock>();
		DontDestroyOnLoad(watcher);
	}

	private void Start() {
	}
}
