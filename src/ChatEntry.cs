/*
 * Defines a serializable chat record and two row views for it. ChatNewItem shows an item that was
 * gained or lost, with an icon, a quantity and a tooltip. ChatUpdate shows a translated notice,
 * colored by its auxtype.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

[Serializable]
public class ChatEntry {
    public string auxtype;
    public string message;
    public string channel;
    public string color;
    public int timestamp;

    public Player player;
    public NewItem newItem;

    public string GetChannel() {
        // Returns the first character of the channel in upper case, so "guild" gives "G". An empty
        // channel gives an empty string, and a null channel throws.
        return (channel.Length >= 1 ? channel.Substring(0, 1) : "").ToUpper();
    }

    public void SetPlayer(Player player) {
        this.player = player;
    }
}

public class ChatNewItem : MonoBehaviour {
    [SerializeField] private Image imgIcon;
    [SerializeField] private TextMeshProUGUI txtPrefix;
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private ItemTooltipHandler tooltipHandler;

    void Awake() {
    }

    private void OnEnable() {
    }

    void Start() {
    }

    /// <summary>
    /// Hides any tooltip shown from this row when the row is disabled or destroyed.
    /// </summary>
    private void OnDisable() {
        tooltipHandler?.HideTooltip();
    }

    private void OnDestroy() {
        tooltipHandler?.HideTooltip();
    }

    public void SetNewItem(NewItem newItem) {
        // The sign of qty picks the wording, and zero counts as removed. Only the size is shown,
        // so a qty of -3 gives "x3".
        bool obtained = newItem.qty > 0;
        var action = obtained ? "obtained" : "removed";
        txtPrefix.text = Translator.Translate("$new_item_" + action + ":");
        newItem.item.SetIconTo(imgIcon);
        newItem.item.SetNameTo(txtName);
        var playerItem = newItem.pItem;
        var qty = Mathf.Abs(newItem.qty);
        var translated = Translator.Translate(newItem.item.core.name);
        var text = string.Format("[{0}] x{1}", translated, qty);

        // The owned total is added only when it is above one, so owning 5 shows " (5)". With no
        // player item, it is treated as 0.
        var ownedQty = playerItem != null ? playerItem.core.qty : 0;
        if (ownedQty > 1) {
            text += string.Format(" ({0})", ownedQty);
        }
        txtName.text = text;

        // The tooltip uses the player's own item when there is one, and otherwise the base item
        // definition.
        if (newItem.tooltip) {
            if (playerItem != null) {
                tooltipHandler.Setup(null, playerItem, ItemTooltipSource.ITEMICON);
            } else {
                tooltipHandler.Setup(newItem.item);
            }
        }
    }
}
public class ChatUpdate : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI txtName;

    private Dictionary<string, string> hexTypes = new() {
        { "profession", "#CAFFC4" },
        { "alphatask", "#FFD7C2" },
        { "questlog", "#F4FFC2" }
    };

    public void SetData(string auxtype, string name) {
        txtName.text = Translator.Translate(name);
        // auxtype must be one of the three keys. Any other value throws KeyNotFoundException.
        txtName.color = UIX.GetColor(hexTypes[auxtype]);
    }
}
