/*
 * Deep-copies a value by writing it to JSON with JsonUtility and reading it back.
 */
using UnityEngine;

public static class CloneHelper
{
	public static T DeepCopy<T>(T original)
	{
		var json = JsonUtility.ToJson(original);
		return JsonUtility.FromJson<T>(json);
	}
}
