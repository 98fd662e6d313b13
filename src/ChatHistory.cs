/*
 * Keeps one static list of chat entries, shared across the process. AddFromPlayer builds an entry
 * from a player and a message, then passes it to AddEntry.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChatHistory {
    public static List<ChatEntry> history = new List<ChatEntry>();
    public static void Clear() {
        UIX.SetLoadingDebug("ChatHistory.Clear");
        history.Clear();
    }
    public static ChatEntry AddEntry(string channel, ChatEntry entry) {
        // Replaces any channel already set on the entry.
        entry.channel = channel;
        history.Add(entry);
        return entry;
    }
    public static ChatEntry AddFromPlayer(Player player, string channel, string message) {
        var chatEntry = new ChatEntry {
            message = message
        };
        chatEntry.SetPlayer(player);
        return AddEntry(channel, chatEntry);
    }
}
