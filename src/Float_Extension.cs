/*
 * Converts floats to ints. ToMs and ToInt floor, so 0.25 s becomes 250 ms and -0.5 becomes -1.
 */
using UnityEngine;

public static class Float_Extension
{
	public static int ToMs(this float value)
	{
		return Mathf.FloorToInt(1000f * value);
	}

	public static int ToInt(this float value)
	{
		return Mathf.FloorToInt(value);
	}

	public static int JSround(this float value)
	{
		// Midpoints go away from zero: 2.5 gives 3 and -2.5 gives -3. Mathf.RoundToInt alone would
		// turn 2.5 into 2.
		return Mathf.RoundToInt((float)System.Math.Round(value, 0, System.MidpointRounding.AwayFromZero));
	}
}
