/*
 * Bottom panel bar that owns the panel buttons and exposes them through a static instance. Unlock
 * state is persisted per key in GameData, and every change re-runs each button's TryDisplay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelsBarController : MonoBehaviour
{
    private static PanelsBarController _this;
    /// <summary>
    /// Returns null before Start has run and after the bar is destroyed, so callers must check it.
    /// </summary>
    public static PanelsBarController Get() { return _this; }

    [SerializeField] List<PanelBarButton> panelButtons = new List<PanelBarButton>();

    void Start() {
        _this = this;
        RefreshButtons();
    }
    void OnDestroy() {
        _this = null;
    }

    public static void Refresh() {
        if (_this == null) {
            return;
        }

        _this.RefreshButtons();
    }

    public void RefreshButtons() {
        panelButtons.ForEach(panelButton => {
            panelButton.TryDisplay();
        });
    }

    public static void Unlock(PanelBarKey key) {
        Toggle(key, true);
    }
    public static void Lock(PanelBarKey key) {
        Toggle(key, false);
    }

    /// <summary>
    /// The key is stored as the lowercase enum name, so renaming an enum member loses its saved
    /// unlock state.
    /// </summary>
    public static void Toggle(PanelBarKey key, bool flag) {
        GameData.SetBool(DataPrefix.PANELS_UNLOCKED, key.ToString().ToLower(), flag);
        Refresh();
    }

    public static bool IsUnlocked(PanelBarKey key) {
        return GameData.GetBool(DataPrefix.PANELS_UNLOCKED, key.ToString().ToLower());
    }

    /// <summary>
    /// Matches buttons by GameObject name and skips destroyed ones. Returns null when no button
    /// matches or the match has no PanelBarLabel.
    /// </summary>
    public PanelBarLabel GetLabel(string name) {
        PanelBarButton button = panelButtons.Find(x => x.gameObject != null && x.gameObject.name == name);
        if (button == null) {
            return null;
        }

        return button.gameObject.GetComponent<PanelBarLabel>();
    }

    public void Show() {
        gameObject.ForceShowFast();
    }
}
