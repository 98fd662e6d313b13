using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A specific implementation for simple tooltips, unlike FloatingMessage this does not transfer parameters and configuration are managed in the prefab
public class SimpleTooltip : FloatingPanel {
    [SerializeField] TextMeshProUGUI txtTooltip;
    [SerializeField] VerticalLayoutGroup vertLGroup; // A valid tool for multi-layout refresh
    string msg = "";
    string code = "";
    string title = "";
    string description = "";
    bool showDescription = false;

    HorizontalAlignmentOptions aligment = HorizontalAlignmentOptions.Left;

    protected virtual void Awake() {
        // The code field is empty at construction, so this only runs if something sets it before
        // Awake.
        if (code != "") {
            SetCode(code, showDescription);
        }
    }





    public void SetCode(string code, bool showDescription = true) {
        // The "$" prefix marks a translation key; the description key is the same code with
        // "_description" appended.
        SetMessage("$" + code, showDescription ? "$" + code + "_description" : "");
    }

    public void SetMessage(string title, string description) {
        msg = "";
        title = Translator.Translate(title);
        description = Translator.Translate(description);
        if (title != "") {
            msg += title;
        }
        // The newline goes in only when both a title and a description are present.
        if (msg != "" && description != "") {
            msg += "\n";
        }
        if (description != "") {
            msg += description;
        }

        // Text is applied later in OnRefreshRequested, not immediately.
        RequestRefresh(0);
    }

    public void SetAligment(HorizontalAlignmentOptions value) {
        aligment = value;
        RequestRefresh(0);
    }


    protected override void OnRefreshRequested(List<int> types) {

        txtTooltip.text = msg;
        txtTooltip.horizontalAlignment = aligment;

        // Bug fix, forced refresh by disabling and renabling
        vertLGroup.enabled = false;
        vertLGroup.enabled = true;

    }
    public override void Update() {
        base.Update();
    }
}
