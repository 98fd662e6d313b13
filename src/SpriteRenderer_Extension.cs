/*
 * Reads and writes a SpriteRenderer's alpha. Color is a struct, so SetAlpha edits a copy and
 * assigns it back.
 */
using UnityEngine;
using UnityEngine.UI;

public static class SpriteRenderer_Extension {
	public static float GetAlpha(this SpriteRenderer sr)
	{
		return sr.color.a;
	}
	public static void SetAlpha(this SpriteRenderer sr, float alpha)
	{
		var color = sr.color;
		color.a = alpha;
		sr.color = color;
	}
}
