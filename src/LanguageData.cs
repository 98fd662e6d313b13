/*
 * Holds key-to-text terms; lookups of absent keys return a marked key instead of throwing.
 */
using System.Collections.Generic;

public class LanguageData
{
    #region Public Fields
    /// <summary>
    /// Never created here, so it must be assigned before Set or Get is called.
    /// </summary>
    public Dictionary<string, string> terms;
    #endregion

    #region Public Methods
    // Interface // Modification
    public void Set(string key, string value)
    {
        // The indexer replaces any existing value for the same key.
        terms[key] = value;
    }

    // Interface // Request
    public string Get(string key)
    {
        if (!terms.ContainsKey(key))
        {
            // For example, a missing "title" yields "%title".
            return "%" + key;
        }

        return terms[key];
    }
    #endregion
}
