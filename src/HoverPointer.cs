/*
 * Runs the registered enter and exit handlers when the pointer enters or leaves this UI object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverPointer : GenericPointer, IPointerEnterHandler, IPointerExitHandler {

    private List<Action> onMouseEnter;
    private List<Action> onMouseExit;
    
    /// <summary>
    /// Removing the action first keeps one copy per delegate, so calling this twice with the same
    /// action leaves it in the list once. Dettach also turns a null list into an empty one.
    /// </summary>
    public void SetOnMouseEnter(Action action, bool single = false) {
        SetOffMouseEnter(action);
        onMouseEnter = Attach(onMouseEnter, action, single);
    }

    public void SetOffMouseEnter(Action action) {
        onMouseEnter = Dettach(onMouseEnter, action);
    }

    public void SetOnMouseExit(Action action, bool single = false) {
        SetOffMouseExit(action);
        onMouseExit = Attach(onMouseExit, action, single);
    }
    public void SetOffMouseExit(Action action) {
        onMouseExit = Dettach(onMouseExit, action);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) {
        Trigger(onMouseEnter);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
        Trigger(onMouseExit);
    }
}
