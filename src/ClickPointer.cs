/*
 * Routes Unity pointer clicks on this object to lists of handlers, with separate lists for left
 * single clicks, left double clicks and right clicks, and a UI sound for each. When no
 * double-click handler exists, a left click fires at once. When one does, the first tap starts a
 * timer that Update runs down, and a second tap inside that window fires the double click instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickPointer : GenericPointer, IPointerClickHandler {

    private List<Action> onClick;
    private List<Action> onDoubleClick;
    private List<Action> onRightClick;

    [SerializeField] public UISoundCode onClickSound = UISoundCode.CLICK_ACTION;
    [SerializeField] public UISoundCode onDoubleClickSound = UISoundCode.CLICK_ACTION;
    [SerializeField] public UISoundCode onRightClickSound = UISoundCode.CLICK_ACTION;

    /// <summary>
    /// Seconds a first tap waits for a second one. A second click 0.2s after the first fires the
    /// double click. If no second click comes within 0.25s, Update fires the single click.
    /// </summary>
    private float tapWait = 0.25f;
    
    public void SetOnClick(Action action, bool single=false) {
        onClick = Attach(onClick, action, single);
    }
    public void SetOnRightClick(Action action) {
        onRightClick = Attach(onRightClick, action);
    }
    public void SetOnDoubleClick(Action action) {
        onDoubleClick = Attach(onDoubleClick, action);
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            if (onDoubleClick == null) {
                AudioController.Get().PlayUISound(onClickSound);
                if (onClick != null) {
                    Trigger(onClick);
                }
                return;
            }
            // Only reached when a double-click list exists. Here a lone tap plays no sound, and
            // its single-click handlers are left for Update to run once the wait runs out.
            tapCount++;
            if (tapCount == 1) {
                tapElapsed = 0;
            }
            if (tapCount >= 2) {
                AudioController.Get().PlayUISound(onDoubleClickSound);
                if (onDoubleClick != null) {
                    Trigger(onDoubleClick);
                }
                tapCount = 0;
            }
        }
        if (eventData.button == PointerEventData.InputButton.Right) {
            if (onRightClick == null) {
                return;
            }
            AudioController.Get().PlayUISound(onRightClickSound);
            Trigger(onRightClick);
        }            
    }
    
    int tapCount = 0;
    float tapElapsed = 0f;

    /// <summary>
    /// The check uses strictly greater than tapWait, so the single click fires on the first frame
    /// after more than 0.25 seconds have built up since the tap. Resetting tapCount makes the next
    /// tap start a new pair.
    /// </summary>
    void Update() {
        if (tapCount == 1) {
            tapElapsed += Time.deltaTime;
            if (tapElapsed > tapWait) {
                if (onClick != null) {
                    Trigger(onClick);
                }
                tapElapsed = 0;
                tapCount = 0;
            }
        }
    }
    

}
