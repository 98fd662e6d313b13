using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Translates keyed terms like $term@p1@p2 into the current language, caching results per source
/// string.
/// </summary>
public class Translator {

	static private Dictionary<Language, LanguageData> dicts = new () {
		{ Language.pt_BR, new PtBrData() },
		{ Language.en_US, new EnUsData() },
	};

	static public LanguageData lgData;
	static private Dictionary<TextMeshProUGUI, string> sourceTMP = new ();
	static private Dictionary<string, string> txCache = new ();

	static public void UpdateLgData (bool lgchanged = false) {
		// Falls back to pt_BR when the selected language has no dictionary.
		lgData = dicts.ContainsKey(GameData.language) ? dicts[GameData.language] : dicts[Language.pt_BR];
		// when the user changes language, cache has to be cleared
		if (lgchanged) {
			// Cached results belong to the old language, so they must go when it changes.
			txCache.Clear();
		}
    }

	static public void UpsertString (Language lg, string key, string value) {
		if (!dicts.ContainsKey(lg)) {
			return;
		}
		dicts[lg].Set(key, value);
	}

	/// <summary>
	/// Returns true only when every term found in any dictionary exists in all of them; each
	/// missing key is logged.
	/// </summary>
	static public bool CheckData () {
		// for each term present in any dictionary, we should have it also present in all other dictionaries
		// this method checks if the above rule is in place, for internal validity of the translations
		
		var allTerms = new List<string>();
		foreach (var dict in dicts) {
			var dictKeys = dict.Value.terms.Keys;
			foreach (var k in dictKeys) {
				if (!allTerms.Contains(k)) {
					allTerms.Add(k);
				}
			}
		}
		bool anyMissing = false;
		foreach (var term in allTerms) {
			int countIn = 0;
			foreach (var dict in dicts) {
				if (dict.Value.terms.ContainsKey(term)) {
					countIn++;
				}
			}
			if (countIn < dicts.Count) {
				anyMissing = true;
				Debug.LogError("TRANSLATOR KEY MISSING: " + term);
			}
		}

		Debug.LogWarning("anyMissing? " + anyMissing);

		if (anyMissing) {
			return false;
		} else {
			return true;
		}
	}

	static public void Translate (GameObject go, bool translateSource = true) {
		UpdateLgData();

		var texts = go.GetComponentsInChildren<TextMeshProUGUI>();
		foreach (var text_TMP in texts) {
			var text = text_TMP.text;
			// store the source on first execution
			if (translateSource) {
				// A text that was translated before keeps its source here, so re-running on a new
				// language starts from the $ terms and not from already translated output.
				if (sourceTMP.ContainsKey(text_TMP)) {
					// in the  cache it will be the source
					text = sourceTMP[text_TMP];
				} else {
					if (text != null) {
						// translated text could be different, this case means it has the $ term marker, and it changed
						var translatedText = Translator.Translate(text);
						// Only texts with a term marker that actually changed are remembered;
						// plain texts are left out of the map.
						if (text.Contains("$") && text != translatedText) {
							sourceTMP[text_TMP] = text;
						}
					}
				}
			}
			text_TMP.text = Translate(text); // we always use the translated version immediately
			
			// call mesh update to prevent disappearing texts
			text_TMP.ForceMeshUpdate(true);

			// A new refresher component is added on every call, so repeated calls stack them on
			// the same object.
			text_TMP.gameObject.AddComponent<TMPRefresher>();
		}
	}

	static public string Translate(string text) {
		if (text == null || text == "") {
			return text;
		}
		if (!txCache.ContainsKey(text)) {
			UpdateLgData(); // this call takes a while and is the main reason we use cache
			// Up to four parameters follow a term, each starting with @, e.g. "$hello@Ana" fills
			// {1} with "Ana".
			var pattern = new Regex(@"(?<termo>\$[a-zA-Z_0-9]+)(?<p1>@[^@]*)?(?<p2>@[^@]*)?(?<p3>@[^@]*)?(?<p4>@[^@]*)?");
			txCache[text] = pattern.Replace(text, TranslateMatch);
		}
		
		return txCache[text];
	}

	static public string TranslateMatch(Match m) {
		// Missing groups give empty strings, so unused placeholders like {3} are replaced with "".
		var termo = m.Groups["termo"].Value.Replace("$", "");
		var p1 = m.Groups["p1"].Value.Replace("@", "");
		var p2 = m.Groups["p2"].Value.Replace("@", "");
		var p3 = m.Groups["p3"].Value.Replace("@", "");
		var p4 = m.Groups["p4"].Value.Replace("@", "");
		var text = lgData.Get(termo);
		if (text == null) {
			Debug.Log("lgData.Get() returned null for term=" + termo);
			return "";
		}
		if (text == "%" + termo) {
			// a message if the term was not found
			var msg = "Termo $" + termo + " não está cadastrado nos dicionários (" + lgData.terms.Count + " termos).";
		}
		// Parameters are translated too, so a parameter can itself be a $ term.
		text = text.Replace("{1}", Translate(p1));
		text = text.Replace("{2}", Translate(p2));
		text = text.Replace("{3}", Translate(p3));
		text = text.Replace("{4}", Translate(p4));
		return text;
	}
}
