using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Controls a generic slider and provides options for different styles.
public class SliderControlller : MonoBehaviour {
    [SerializeField] RectTransform rectFill; // Slider's filler
    [SerializeField] RectTransform rectReference;
    [SerializeField] Image imgFill; // Slider`s image
    [SerializeField] TextMeshProUGUI txtFill; // Slider's text

    public Func<float, float> easing = EasingFunctions.Linear;
    public float duration = 1f;

    private float slidevalue = 1;

    private int current = 0; // Current val (0)
    private int currentBefore = 0;
    private int total = 0; // Max val for display (0)
    private float pr; // Floating percentage


    // Changes from & to
    private float from = 0;
    private float to = 0;
    private float time = 0;

    // Smoothing is a one-time flag for transitions
    private bool smoothing = false;
    private bool smoothingText = false;
    private bool pending = false; // An update is required

    private void Awake() {

    }

    private void OnEnable() {
    }

    private void Start() {
        // Sizes the fill once the layout exists; if the reference width is still negative, Update
        // retries through the pending flag.
        UpdateWidth();
    }

    private void OnDisable() {
    }

    private void OnDestroy() {
    }

    // Displays the full slider quickly
    public void Show() {
        gameObject.ForceShowFast();
    }

    // Hides the slider quickly
    public void Hide() {
        gameObject.SetAlpha(0f);
    }

    // Sets up for an animated transition
    public void Config(float duration, Func<float, float> easing) {
        this.duration = duration;
        this.easing = easing;
    }


    // Sets the slide to the given percentage
    public Task SetValue(int value, int max, bool smooth = false, bool smoothText = false) {
        // An unchanged value and max skip the animation, so a repeated call snaps the bar to its
        // stored value.
        if (value == current && max == total) {
            smooth = false;
        }
        currentBefore = current;
        current = value;
        total = max;
        // A max of zero gives an infinite or NaN ratio, and a value above max gives more than 1,
        // which UpdateWidth clamps to full.
        pr = (float)value / max;
        return SetValue(pr, smooth, smoothText);
    }

    // Sets the slider to the specified value
    public Task SetValue(float value, bool smooth = false,bool smoothText = false) {
        var dur = this.duration * 1000;
        this.smoothingText = smoothText;
        if (smooth) {
            // Starting from the current displayed fraction lets an interrupted animation continue
            // from where the bar is now, with no jump.
            from = slidevalue; // Set origin
            smoothing = true;
            time = 0;
            to = value;
            // The returned task only waits for the configured duration; it does not track when
            // Update actually finishes the transition.
            return Task.Delay((int)dur);

        } else {
            smoothing = false;
            slidevalue = value;
            UpdateWidth();
            return Task.Delay(1);
        }
    }


    public async void RemoveAfter() {
        // Waits for the slide duration plus 200 ms, so a 1 s duration removes the bar after 1200
        // ms.
        await Task.Delay(Mathf.RoundToInt(duration * 1000) + 200);
        Remove();
    }

    // Fades away and destroys
    public async void Remove(bool fade = true) {

        if (fade) {
            await gameObject.FadeTo(0, 0.1f);
        }
        Destroy(gameObject);
    }


    // Sets the slider's color
    public void SetColor(Color color) {
        imgFill.color = color;
    }

    // Sets the width according to the stored percentage
    public void UpdateWidth() {
        UpdateWidth(slidevalue);
    }

    // Sets the width according to the given percentage
    public void UpdateWidth(float prWidth) {
        // Only the upper bound is clamped; a negative fraction still reaches
        // SetSizeWithCurrentAnchors.
        if (prWidth > 1f) prWidth = 1;

        var compare = rectReference;
        if (compare == null) {
            try {
                // Without a reference, the bar's own transform is the full width; a cast failure
                // leaves the width unchanged.
                compare = (RectTransform)gameObject.transform;
            } catch (Exception) {
                return;
            }

        }
        float px = compare.rect.width;
        if (px < 0) {
            pending = true;
            return;
        }
        pending = false;
        // For example, 0.25 of a 400 px reference gives a 100 px fill.
        float slideWidth = prWidth * px;
        rectFill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, slideWidth);
    }

    // Parsing percentage to text
    public void ShowPercentage() {
        // Uses the ratio from the integer SetValue overload only; the float overload does not
        // update it.
        var val = Mathf.RoundToInt(pr * 100);
        SetLabel($"{val}%");
    }

    public void ShowCurrent() {
        SetLabel($"{current}");
    }

    // Parsing partial to text
    public void ShowPartial() {
        SetLabel($"{current} / {total}");
    }

    public void SetLabel(string label) {
        txtFill.text = Translator.Translate(label);
    }

    // Transition on update
    public void Update() {
        if (pending) {
            UpdateWidth();
        }
        if (smoothing) {
            time += Time.deltaTime; // Increase transition over time
            // A duration of zero makes this infinity on the first frame, which the clamp turns
            // into an immediate finish.
            var timer = time / duration;
            if (timer >= 1) {
                timer = 1;
            }
            slidevalue = from + (to - from) * easing(timer);
            UpdateWidth();
            if (smoothingText) {
                var dif = current - currentBefore;
                // The label count moves linearly with time and ignores the easing applied to the
                // bar width.
                var shownCurrent = currentBefore + Mathf.RoundToInt(dif * timer);
                SetLabel($"{shownCurrent} / {total}");
            }
            if (timer >= 1) {
                smoothing = false;
            }
        }

    }
}
