/*
 * Registers this panel with UIX while enabled and unregisters it when disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TemporaryFloatingPanel : MonoBehaviour {
    void OnEnable() {
        UIX.AddTemporaryPanel(this);
    }

    void OnDisable() {
        UIX.RemoveTemporaryPanel(this);
    }
}
