/*
 * Extension methods that show, hide and fade GameObjects through a CanvasGroup's alpha, plus
 * hierarchy and prefab helpers. SetAlpha adds a CanvasGroup when it is missing and keeps the
 * object active exactly while alpha is non-zero. GetAlpha also adds a CanvasGroup, so even reading
 * alpha can change the object. Timed fades are delegated to UIX. FadeTo, Hide, TryForceShow and
 * TryHide call UIX.StopFading on the object before they act.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

public static class GameObject_Extension {
	public static GameObject Unclone(this GameObject go)
	{
		go.name = go.name.Replace("(Clone)", "");
		return go;
	}

	public static Task FadeTo(this GameObject go, float to, float duration=-1)
	{
		// On an object that has never had a CanvasGroup, a fade-in would start from the new
		// group's default alpha of 1. The object is therefore activated and set to 0 first, so the
		// fade has a range to cover.
		if(to==1 && go.GetComponent<CanvasGroup>()==null) {
			go.SetActive(true);
			go.EnforceCanvasGroup().alpha = 0;
		}
		if(duration<0) {
			// A negative duration (the default) picks UIX.fadeInDuration when the current alpha is
			// below the target. Otherwise, including when alpha already equals the target, it
			// picks UIX.fadeOutDuration.
			duration = go.GetAlpha()<to ? UIX.fadeInDuration : UIX.fadeOutDuration;
		}
		UIX.StopFading(go);
		return UIX.FadeFromTo(go, -1, to, duration);
	}

	public static Task FadeFromTo(this GameObject go, float from, float to, float duration)
	{
		return UIX.FadeFromTo(go, from, to, duration);
	}

	public static void StopFading(this GameObject go)
	{
		UIX.StopFading(go);
	}

	public static void Translate(this GameObject go)
	{
		Translator.Translate(go);
	}

	public static void Show(this GameObject go)
	{
		go.SetActive(true);
		go.SetAlpha(1);
	}
	public static void Hide(this GameObject go)
	{
		UIX.StopFading(go);
		go.SetAlpha(0);
		go.SetActive(false);
	}

	/// <summary>
	/// Resets alpha to 0 even when the object is fully visible, then starts a fade to 1 over the
	/// given duration. The Task is not returned, so callers cannot await it.
	/// </summary>
	private static void ForceShow(this GameObject go, float duration)
	{
		go.EnforceCanvasGroup().alpha = 0;
		go.FadeTo(1, duration);
	}

	public static void ForceShowNow(this GameObject go)
	{
		go.SetActive(true);
		go.SetAlpha(1);
	}

	public static void TryForceShow(this GameObject go)
	{
		UIX.StopFading(go);
		// An active object at alpha 1 is left as it is. Any other state, including a half-finished
		// fade, restarts a 0.1 fade from 0.
		if(go.activeSelf && go.GetAlpha()==1) {
			return;
		}
		go.ForceShowFast();
	}
	/// <summary>
	/// ForceShowFast and ForceShowNormal differ only in the duration passed to ForceShow: 0.1 and
	/// 0.3.
	/// </summary>
	public static void ForceShowFast(this GameObject go)
	{
		go.ForceShow(.1f);
	}
	public static void ForceShowNormal(this GameObject go)
	{
		go.ForceShow(.3f);
	}

	public static Task TryHide(this GameObject go)
	{
		UIX.StopFading(go);
		if(!go.activeSelf) {
			// An inactive object yields null rather than a Task, so check the result before
			// awaiting it.
			return null;
		}
		return go.FadeTo(0, .1f);
	}

	public static void SetAlpha(this GameObject go, float alpha)
	{
		if(go==null) {
			return;
		}
		go.EnforceCanvasGroup().alpha = alpha;
		// Alpha 0 deactivates the object and any other value activates it. The activeSelf check
		// skips SetActive calls that would change nothing.
		bool shouldBeActive = alpha!=0;
		if(go.activeSelf!=shouldBeActive) {
			go.SetActive(shouldBeActive);
		}
	}
	public static float GetAlpha(this GameObject go)
	{
		if(go==null) {
			return 0;
		}
		// An object without a CanvasGroup gets one here, and its alpha then reads 1.
		return go.EnforceCanvasGroup().alpha;
	}
	private static CanvasGroup EnforceCanvasGroup(this GameObject go)
	{
		if(go==null) {
			return null;
		}
		CanvasGroup cg = go.GetComponent<CanvasGroup>();
		if(cg==null) {
			cg = go.AddComponent<CanvasGroup>();
		}
		return cg;
	}

	public static GameObject AddPrefab(this GameObject go, string prefabPath)
	{
		return UIX.Add(prefabPath, true, go);
	}
	public static T FGet<T>(this GameObject go, string path)
	{
		// The path is relative to this object and must exist. Otherwise Find yields null and the
		// GetComponent call throws.
		return go.transform.Find(path).GetComponent<T>();
	}
	public static void Empty(this GameObject go)
	{
		go.transform.Empty();
	}
	public static void SetParent(this GameObject go, GameObject parent)
	{
		// Both overloads use SetParent's default, which keeps the world position.
		go.transform.SetParent(parent.transform);
	}
	public static void SetParent(this GameObject go, Transform parent)
	{
		go.transform.SetParent(parent);
	}
	public static void SafeDestroy(this GameObject go)
	{
		// Object.Destroy is deferred and meant for play mode. In edit mode the object is removed
		// at once with DestroyImmediate.
		if(Application.isPlaying) {
			GameObject.Destroy(go);
		} else {
			GameObject.DestroyImmediate(go);
		}
	}

	public static string GetPath(this GameObject go)
	{
	    // Recurses once per ancestor and joins names from the root down. A root "A" with child "B"
	    // gives "A/B".
	    return go.transform.parent != null
			? go.transform.parent.gameObject.GetPath() + "/" + go.name
			: go.name;
	}
}
