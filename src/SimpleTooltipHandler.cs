/*
 * Shows one tooltip shared by every handler when the pointer enters this object, and hides it on
 * exit. ShowTooltip creates the tooltip from a prefab under UIX's top window on first use and
 * fills it from the title and description or from the prefixed code. It then applies alignment,
 * attachment, growth and offset before anchoring the tooltip here. Callbacks added through OnEnter
 * and OnExit run after the show or hide, and canActivate gates only entering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SimpleTooltipHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField] string code = "";
    [SerializeField] string title = "";
    [SerializeField] string desc = "";
    [SerializeField] FloatingAttachX attachX = FloatingAttachX.DEFAULT;
    [SerializeField] FloatingAttachY attachY = FloatingAttachY.DEFAULT;
    [SerializeField] FloatingGrowX growX = FloatingGrowX.DEFAULT;
    [SerializeField] FloatingGrowY growY = FloatingGrowY.DEFAULT;
    TMPro.HorizontalAlignmentOptions aligment = TMPro.HorizontalAlignmentOptions.Left;
    [SerializeField] bool showDescription = true;
    [SerializeField] string prefix = "tt_";
    [SerializeField] float offsetX = 0;
    [SerializeField] float offsetY = 0;
    public bool canActivate = true;
    List<Action> extraOnEnter = new List<Action>();
    List<Action> extraOnExit = new List<Action>();

    /// <summary>
    /// Static, so all handlers share one instance, and whichever handler is disabled destroys it
    /// for everyone.
    /// </summary>
    static SimpleTooltip tooltip;

    void OnDisable() {
        tooltip?.Destroy();
        tooltip = null;
    }



    /// <summary>
    /// Actions accumulate, and each one added runs on every later pointer enter.
    /// </summary>
    public void OnEnter(Action newAction) { // Add action to actions new list already invoked (Recharge actions)
        extraOnEnter.Add(newAction);
    }

    public void OnExit(Action newAction) { // Add action to actions new list already invoked (Recharge actions)
        extraOnExit.Add(newAction);
    }


    public void OnPointerEnter(PointerEventData eventData) {
        if (!canActivate) {
            return;
        }
        ShowTooltip();
        extraOnEnter.ForEach((Action act) => {
            act();
        });
    }

    public void OnPointerExit(PointerEventData eventData) {
        HideTooltip();
        extraOnExit.ForEach((Action act) => {
            act();
        });
    }

    public void Empty() {
        code = "";
        title = "";
        desc = "";
    }

    public void SetCode(string value, bool overwrite = true) {
        // An empty or null code is always replaced, so SetCode("x", false) on an empty handler
        // still stores "x".
        if (code == "" || code is null) {
            overwrite = true;
        }
        if (overwrite) {
            code = value;
        }
    }

    public void SetMessage(string title,string desc) {
        // A null code makes ShowTooltip and Reshow skip the code branch and show the title and
        // description.
        this.code = null;
        this.title = title;
        this.desc = desc;
    }

    public void SetAligment(TMPro.HorizontalAlignmentOptions value) {
        aligment = value;
    }

    private void ShowTooltip() {
        GameObject topwindow = UIX.GetTopWindow();
        if (code == "" && title == "" && desc =="") {
            return;
        }
        // Try to start already-created tooltip
        if (tooltip == null) {
            // Created once and reused, since HideTooltip only hides it.
            tooltip = UIX.Add("Prefabs/UI/Canvas/SimpleTooltip", true, topwindow).GetComponent< SimpleTooltip >() ;
        }
        // Attach position
        tooltip.transform.SetParent( topwindow.transform);  


        if (title != ""|| desc != "") {
            tooltip.SetMessage(title,desc);
        }

        // Runs after SetMessage, so when both a message and a code are set, the code's text wins;
        // for example, code "x" shows "$tt_x" after translation.
        if (code!= ""&&code!=null) {
            tooltip.SetCode(prefix + code, showDescription);
        }

        tooltip.SetAligment(aligment);
        tooltip.SetAttach(attachX,attachY);
        tooltip.SetGrow(growX,growY);
        tooltip.SetOffset(offsetX,offsetY);

        tooltip.AttachPosition(this.gameObject); // Attach to this panel
    }

    /// <summary>
    /// Checks if current tooltip message is upto date.
    /// </summary>
    public void Reshow() {
        // Refreshes text only on an open tooltip; position and layout settings stay as ShowTooltip
        // left them.
        if (tooltip == null) {
            return;
        }

        if (title != "" || desc != "") {
            tooltip.SetMessage(title, desc);
        }

        if (!string.IsNullOrEmpty(code)) {
            tooltip.SetCode(prefix + code, showDescription);
        }
    }

    void HideTooltip() {
        if (tooltip!=null) {
            tooltip.Hide();
        }
    }
}
