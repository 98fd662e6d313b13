/*
 * String helpers: translation through Translator, rich-text color tags, float parsing in the
 * invariant culture, and Json.NET deserialization.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;

public static class String_Extension
{
	public static string Translate(this string entry)
	{
		return Translator.Translate(entry);
	}

	public static string WrapColor(this string entry, Color color)
	{
		return entry.WrapColor(color.HexCode());
	}

	public static string WrapColor(this string entry, string hexcolor)
	{
		// "Hi" with "#FF0000" gives "<color=#FF0000>Hi</color>". The Color overload builds the hex
		// string through HexCode first.
		return "<color="+hexcolor+">"+entry+"</color>";
	}

	public static float ToFloat(this string entry, float defaultValue=0)
	{
		float val;
		// Parsing uses the invariant culture, so "1.5" gives 1.5 on any device locale. "1,5" and
		// null fail and return defaultValue.
		bool parsed = float.TryParse(entry, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
		return parsed ? val : defaultValue;
	}

	public static T ToClass<T>(this string data)
	{
		return JsonConvert.DeserializeObject<T>(data);
	}
}
