/*
 * Holds one chat channel's state and keeps a dropdown option's text in step with it. Each call to
 * SetPlayers sorts the player names and rebuilds a translated label that ends with the player
 * count.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChannelData {
    public int index;
    public string letter;
    public string code;
    public string label;
    public bool enabled;
    public TMP_Dropdown.OptionData opt;

    private List<string> charnames = new List<string>();

    /// <summary>
    /// The option starts as "?" and is filled in straight away, because SetPlayers calls
    /// UpdateOption.
    /// </summary>
    public ChannelData(string letter, string code, bool enabled) {
        this.letter = letter;
        this.code = code;
        this.enabled = enabled;
        opt = new TMP_Dropdown.OptionData {
            text = "?"
        };
        SetPlayers(new List<string>());
    }

    void UpdateOption() {
        var translated = Translator.Translate("$chat_channel_" + code);
        // The comparison is case-sensitive. With letter "X", code "Xy" gives just the translation,
        // while code "xy" gives "X:" plus the translation. An empty code or letter throws.
        if (code[0] == letter[0]) {
            label = translated;
        } else {
            label = letter + ":" + translated;
        }
        label = label + " [" + charnames.Count + "]";
        opt.text = label;
    }

    public void SetPlayers(List<string> list) {
        var myplayer = MyPlayer.Get();
        // Adds the local player if missing, so the count is at least one. The caller's list is
        // changed, sorted and kept as is, not copied.
        if (!list.Contains(myplayer.core.name)) {
            list.Add(myplayer.core.name);
        }
        charnames = list;
        charnames.Sort();
        UpdateOption();
    }

    public string GetList() {
        var playerCount = charnames.Count;
        var playerNames = string.Join(", ", charnames);
        // Passes the code, count and names to Translator.Translate as a single @-separated string.
        return Translator.Translate(string.Format("$chat_players_on_channel@{0}@{1}@{2}", code, playerCount, playerNames));
    }

    public void SetEnabled(bool flag) {
        enabled = flag;
    }
}
