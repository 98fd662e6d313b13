/*
 * Formats an int with group separators and no decimals in the current culture, for example
 * "1,234,567".
 */
using UnityEngine;
using UnityEngine.UI;

public static class Int_Extension {
	public static string ToCurrency(this int entry)
	{
		return entry.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);
	}
}
