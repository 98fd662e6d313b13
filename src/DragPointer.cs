/*
 * Lets a UI object be dragged by moving a faded clone of it with the pointer while the original
 * stays in place at its own alpha. Registering any drag handler turns the clone on. OnBeginDrag
 * builds the clone, OnDrag moves it to each pointer position, and OnEndDrag destroys it and
 * restores the original to full alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragPointer : GenericPointer, IBeginDragHandler, IEndDragHandler, IDragHandler {
    
    private List<Action> onBeginDrag;
    private List<Action> onDrag;
    private List<Action> onEndDrag;

    private bool draggable = false;
    private bool dragCopy = false;
    private float alphaOriginal = 1f;
    private float alphaCopy = 1f;
    
    private GameObject dragCopyObject;
    
    public void SetOnBeginDrag(Action action) {
        onBeginDrag = Attach(onBeginDrag, action);
        draggable = true;
    }

    public void ConfigDragCopy(float aOriginal, float aCopy) {
        alphaOriginal = aOriginal;
        alphaCopy = aCopy;
        dragCopy = true;
    }

    public void SetOnDrag(Action action) {
        onDrag = Attach(onDrag, action);
        draggable = true;
    }

    /// <summary>
    /// Only this drag setter takes single, which replaces all earlier end handlers instead of
    /// adding one.
    /// </summary>
    public void SetOnEndDrag(Action action, bool single = false) {
        onEndDrag = Attach(onEndDrag, action, single);
        draggable = true;
    }


    public bool dragging = false;

    public void OnBeginDrag(PointerEventData eventData) {
        dragging = true;
        Trigger(onBeginDrag);
        if (draggable) {
            dragCopyObject = Instantiate(gameObject);
            dragCopyObject.transform.SetParent(GameObject.Find("Canvas").transform);
            // No puede haber otros DragPointer.
            Destroy(dragCopyObject.GetComponent<DragPointer>());
            
            // When the source carries an ItemIcon, that component's ReplicateTo is given the
            // clone.
            ItemIcon ii;
            gameObject.TryGetComponent<ItemIcon>(out ii);
            if (ii != null) {
                ii.ReplicateTo(dragCopyObject);   
            }
            
            // Copies the source's size onto the clone after the clone has been reparented under
            // Canvas.
            RectTransform r = gameObject.GetComponent<RectTransform>();
            dragCopyObject.GetComponent<RectTransform>().sizeDelta = r.sizeDelta;
            
            dragCopyObject.transform.MoveToFront();
            gameObject.SetAlpha(alphaOriginal);
            dragCopyObject.SetAlpha(alphaCopy);
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if (draggable) {
            dragCopyObject.transform.position = eventData.position;
        }
        Trigger(onDrag);
    }

    /// <summary>
    /// Here the clone is destroyed and the alpha reset before the end handlers run, the reverse of
    /// CompletePointer's order.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData) {
        dragging = false;
        if (draggable) {
            Destroy(dragCopyObject);
            gameObject.SetAlpha(1f);
        }
        Trigger(onEndDrag);
    }

}
