/*
 * Builds translation keys from enum values and maps a CoreElement to a GameCurrency. Each key is
 * "$", then a category segment, then the member name in lower case, so a RarityQuality member X
 * with prefix "unit" gives "$unit_rarity_x".
 */
using UnityEngine;
using UnityEngine.UI;

public static class MyEnumExtensions {
	public static string TranslateKey(this ItemCategory entry)
	{
		return "$item_category_"+entry.ToString().ToLower();
	}

	public static string TranslateKey(this ItemType entry)
	{
		return "$item_type_"+entry.ToString().ToLower();
	}

	/// <summary>
	/// The prefix defaults to "item", which produces the "$item_rarity_" form of the key.
	/// </summary>
	public static string TranslateKey(this RarityQuality entry, string prefix="item")
	{
		return "$"+prefix+"_rarity_"+entry.ToString().ToLower();
	}

	public static string TranslateKey(this SummonQuality entry)
	{
		return "$unit_rarity_"+entry.ToString().ToLower();
	}

	public static string TranslateKey(this ItemSubType entry)
	{
		return "$item_subtype_"+entry.ToString().ToLower();
	}
}

public static class CoreElementExtensions
{
	public static GameCurrency ToCurrency(this CoreElement entry)
	{
		GameCurrency currency;
		// The lookup name is the element's name plus "_ESSENCE", and the match is case-sensitive.
		// If no member has that name, TryParse leaves currency at default(GameCurrency), and that
		// value is returned.
		System.Enum.TryParse($"{entry}_ESSENCE", out currency);
		return currency;
	}
}
