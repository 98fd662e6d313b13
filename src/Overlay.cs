/*
 * Drives a full-screen overlay made of a background layer, a bottom text line and a main status
 * panel. It fades the overlay in or out and reorders it among its siblings. FadeOverlay is the
 * common path: the semi-overlay and main-status calls pick a target alpha and reach it there,
 * after any fade already running on both layers is stopped.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Overlay : MonoBehaviour {

    [SerializeField] private GameObject bgOverlay;
    [SerializeField] private GameObject goTextOverlay;
    
    [SerializeField] private GameObject goMainStatus;

    public string colorError = "FF8F8F";

   

    [SerializeField] private TextMeshProUGUI txBottom;
    [SerializeField] private TextMeshProUGUI txtMainTitle;
    [SerializeField] private TextMeshProUGUI txtMainDescription;
    [SerializeField] private TextMeshProUGUI txtMainHelp;

    [SerializeField] private ClickPointer pointer;

    public void SetActive(bool flag) {
        gameObject.SetActive(flag);
    }
    
    public async Task FadeSemiOverlay(string text = null, bool moveToFront = false) {
        MoveToFrontIf(moveToFront);
        await FadeOverlay(0.7f, text, -1f);
    }

    public void ShowSemiOverlay(string text = null, bool moveToFront = false) {
        MoveToFrontIf(moveToFront);
        // Not awaited: the fade starts with a zero duration and this method returns at once.
        FadeOverlay(0.7f, text, 0);
    }
    
    public void SetMainStatusColor(Color color) {
        txtMainTitle.color = color;
    }
    public async Task ShowMainStatus(string title, string description, string help="", Color? color = null) {
        // Controls are disabled before the panel appears. Nothing in this method enables them
        // again.
        Controls.Get().DisableAll();
        if (color != null) {
            SetMainStatusColor(color.Value);
        }
        txtMainTitle.text = Translator.Translate(title);
        txtMainDescription.text = Translator.Translate(description);
        // Help is translated only when given. The default empty string stays empty.
        txtMainHelp.text = help != "" ? Translator.Translate(help) : "";
        
        
        goMainStatus.SetActive(true);
        await FadeOverlay(0.85f);
    }

    /// <summary>
    /// The background fades to the requested alpha, while the root object goes to fully visible, or
    /// to 0 when to is 0. For example, to 0.7 gives a background at 0.7 on a root at 1. A fade-out
    /// on an inactive overlay returns before touching anything. Only a target of exactly 1 moves
    /// the overlay to the front.
    /// </summary>
    public async Task FadeOverlay(float to, string text = null, float duration = -1f) {
        UIX.Step(text);
        if (to == 0f) {
            if (!gameObject.activeSelf) {
                return;
            }
        }
        UIX.StopFading(gameObject);
        UIX.StopFading(bgOverlay);
        MoveToFrontIf(to == 1f);
        SetActive(true);
        
        if (text != null) {
            SetOverlayText(text);
        }
        
        bgOverlay.FadeTo(to, duration);
        await gameObject.FadeTo(to == 0f ? 0 : 1, duration);
    }
    public void ShowOverlay(float alpha, string text = null) {
        SetActive(true);
        goTextOverlay.SetActive(true);
        // Sets alpha at once, with no fade, on the first CanvasGroup found under each layer.
        bgOverlay.GetComponentInChildren<CanvasGroup>().alpha = alpha;
        goTextOverlay.GetComponentInChildren<CanvasGroup>().alpha = alpha;
        if (text != null) {
            SetOverlayText(text);
        }
    }

    public Task ShowDisconnect(string sufix, string text) {
        MoveToFront();
        SetOverlayText(text);
        return ShowMainStatus("$disconnect_title", "$disconnect_description" + sufix, "", color:UIX.colorNegativeBright);

    }

    public void SetOverlayText(string value) {
        if (txBottom == null) {
            return;
        }
        txBottom.text = Translator.Translate(value);

    }

    public void HideOverlay() {
        UIX.StopFading(gameObject);
        UIX.StopFading(bgOverlay);
        SetActive(false);
    }

    public void MoveOverlayBehind(GameObject go) {
        if (go == null || go.transform == null) {
            return;
        }
        // The overlay takes go's sibling index. When it starts later in the sibling order than go,
        // it ends just before go, and go shifts up one place.
        var n = go.transform.GetSiblingIndex();
        transform.SetSiblingIndex(n);
    }

    public void MoveToFront() {
        transform.MoveToFront();
    }
    public void MoveToFrontIf(bool flag) {
        if (flag) {
            MoveToFront();
        }
    }
}
