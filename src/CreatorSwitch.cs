/*
 * Holds an integer setting that the previous and next buttons move by stepValue, wrapping between
 * minValue and maxValue, and shows the current position as a step/total label that is refreshed
 * whenever the value changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CreatorSwitch : StereoBehaviour {
    [SerializeField] private ClickPointer btnPrev;
    [SerializeField] private ClickPointer btnNext;
    [SerializeField] private TextMeshProUGUI txtPart, txtStep;
    [SerializeField] private int minValue, maxValue, stepValue;
    public MutableVar<int> swvalue = new MutableVar<int>();

    public override string GetLogKey() {
        return $"CreatorSwtich";
    }

    private void Start() {
        // add behavior to buttons
        btnPrev.SetOnClick(OnClickPrevButton);
        btnNext.SetOnClick(OnClickNextButton);

        // watch for changes, set at first
        swvalue.OnChange(RequestRefresh);
        // The change listener is attached before this first Set, so the label can be drawn from
        // the starting value.
        swvalue.Set(minValue);
    }

    public int value {
        get => swvalue.Get();
        set => swvalue.Set(value);
    }

    private void OffSetValue(int offset) {
        int newvalue = swvalue.Get() + offset;
        // Wraps rather than clamps: with min 0, max 10 and step 2, pressing previous at 0 gives -2
        // and lands on 10.
        if(newvalue < minValue) { newvalue = maxValue; }
        if(newvalue > maxValue) { newvalue = minValue; }

        Log($"newvalue={newvalue}");

        swvalue.Set(newvalue);
    }

    public void Randomize() {
        int start = minValue / stepValue;
        int end = maxValue / stepValue;
        // Next excludes its upper bound, so end + 1 lets the last step be picked, and the result
        // is always a multiple of stepValue.
        int random = new System.Random().Next(start, end + 1);
        swvalue.Set(random * stepValue);
    }

    #region UI Methods

    protected override void OnRefreshRequested(List<int> types) {
        int step, total;
        step = value / stepValue;
        total = maxValue / stepValue;
        // A zero minimum adds one so the first value counts as step 1: value 4, step 2 and max 10
        // show 3/6.
        if(minValue == 0) { step++; total++; }
        txtStep.text = $"{step}/{total}";
    }

    private void OnClickPrevButton() {
        OffSetValue(-stepValue);
    }
    private void OnClickNextButton() {
        OffSetValue(stepValue);
    }

    #endregion
}
