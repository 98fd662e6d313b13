/*
 * Clear ignores its argument and does nothing. Log writes one "Key: …, Value: …" line per
 * Hashtable entry to Unity's debug log, and a null value prints as empty.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System;

public class Console
{
	public static void Clear([CallerFilePath] string callerFilePath="")
	{
	}

	public static void Log(Hashtable table)
	{
		foreach (DictionaryEntry de in table)
		{
			UnityEngine.Debug.Log("Key: " + de.Key?.ToString() + ", Value: " + de.Value?.ToString());
		}
	}
}
