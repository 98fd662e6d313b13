/*
 * Formats a Color as "#RRGGBB" without alpha, so pure red gives "#FF0000".
 */
using UnityEngine;
using UnityEngine.UI;

public static class MyColorExtensions {
	public static string HexCode(this UnityEngine.Color entry)
	{
		return "#" + ColorUtility.ToHtmlStringRGB(entry);
	}
}
