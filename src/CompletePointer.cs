/*
 * Combines click, double-click, hover and drag handling on one UI object, each event kept as a
 * list of handlers filled through the Set and Unset methods. Left clicks use a tap counter and an
 * Update timer, so single clicks are delayed only while a double-click list exists. The dragging
 * flag, set by the drag callbacks, silences hover-enter while this object is dragged.
 * triggerExitOnClick makes the click paths that play a sound run the exit handlers before the
 * click handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CompletePointer : GenericPointer, 
    IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, 
    IBeginDragHandler, IEndDragHandler, IDragHandler {
    
    private List<Action> onClick;
    private List<Action> onDoubleClick;
    private List<Action> onMouseEnter;
    private List<Action> onMouseExit;
    private List<Action> onRightClick;

    private List<Action> onBeginDrag;
    private List<Action> onDrag;
    private List<Action> onEndDrag;
    
    [SerializeField] public UISoundCode onClickSound = UISoundCode.CLICK_ACTION;
    [SerializeField] public UISoundCode onDoubleClickSound = UISoundCode.CLICK_ACTION;
    [SerializeField] public UISoundCode onRightClickSound = UISoundCode.CLICK_ACTION;
    [SerializeField] public UISoundCode onHoverSound = UISoundCode.CLICK_ACTION;

    public bool triggerExitOnClick = true;

    public void SetOnClick(Action action, bool single=false) {
        onClick = Attach(onClick, action, single);
    }
    
    public void UnsetClick() {
        onClick?.Clear();
    }
    
    public void SetOnRightClick(Action action, bool single=false) {
        onRightClick = Attach(onRightClick, action, single);
    }
    public void UnsetRightClick() {
        onRightClick?.Clear();
    }
    
    public void SetOnDoubleClick(Action action, bool single=false) {
        onDoubleClick = Attach(onDoubleClick, action, single);
    }
    /// <summary>
    /// Clears the list in place rather than nulling it, so onDoubleClick stays non-null afterward
    /// and left clicks still go through the tap counter and delay.
    /// </summary>
    public void UnsetDoubleClick() {
        onDoubleClick?.Clear();
    }
    
    public void OnPointerClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            
            if (onDoubleClick == null) {
                    AudioController.Get().PlayUISound(onClickSound);
                if (triggerExitOnClick) {
                    Trigger(onMouseExit);
                }
                if (onClick != null) {
                    Trigger(onClick);
                }
                return;
            } 
            // A first tap only starts the timer. The single-click handlers run from Update if no
            // second tap arrives within tapWait.
            tapCount++;
            if (tapCount == 1) {
                tapElapsed = 0;
            }
            if (tapCount >= 2) {
                    AudioController.Get().PlayUISound(onDoubleClickSound);
                if (triggerExitOnClick) {
                    Trigger(onMouseExit);
                }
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
            if (triggerExitOnClick) {
                Trigger(onMouseExit);
            }
            Trigger(onRightClick);
        }            
    }
    public void SetOnMouseEnter(Action action, bool single = false) {
        onMouseEnter = Attach(onMouseEnter, action, single);
    }

    public void UnsetMouseEnter() {
        onMouseEnter?.Clear();
    }

    public void SetOnMouseExit(Action action, bool single = false) {
        onMouseExit = Attach(onMouseExit, action, single);
    }
    public void UnsetMouseExit() {
        onMouseExit?.Clear();
    }

    /// <summary>
    /// Skipped while this object is being dragged, so neither the hover sound nor the enter
    /// handlers run during a drag.
    /// </summary>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) {
        if (dragging) {
            return;
        }
            AudioController.Get().PlayUISound(onHoverSound);
        Trigger(onMouseEnter);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
        Trigger(onMouseExit);
    }
    
    
    private float tapWait = 0.25f;
    
    int tapCount = 0;
    float tapElapsed = 0f;

    /// <summary>
    /// Set by any of the SetOn*Drag methods. Without it, drag events still run their handlers but
    /// no floating copy is made.
    /// </summary>
    private bool draggable = false;
    private bool dragCopy = false;
    private float alphaOriginal = 1f;
    private float alphaCopy = 1f;
    
    private GameObject dragCopyObject;
    
    public void SetOnBeginDrag(Action action) {
        onBeginDrag = Attach(onBeginDrag, action);
        draggable = true;
    }

    /// <summary>
    /// Alphas applied during a drag: aOriginal goes to the object left in place and aCopy to the
    /// copy that follows the pointer. Both default to 1.
    /// </summary>
    public void ConfigDragCopy(float aOriginal, float aCopy) {
        alphaOriginal = aOriginal;
        alphaCopy = aCopy;
        dragCopy = true;
    }

    public void SetOnDrag(Action action) {
        onDrag = Attach(onDrag, action);
        draggable = true;
    }

    public void SetOnEndDrag(Action action) {
        onEndDrag = Attach(onEndDrag, action);
        draggable = true;
    }


    public bool dragging = false;

    /// <summary>
    /// Runs the begin handlers first, then clones this whole object under the object named Canvas,
    /// raises the clone to the front and sets both alphas. Exit handlers run last.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) {
        dragging = true;
        Trigger(onBeginDrag);
        if (draggable) {
            dragCopyObject = Instantiate(gameObject);
            dragCopyObject.transform.SetParent(GameObject.Find("Canvas").transform);
            dragCopyObject.transform.MoveToFront();
            gameObject.SetAlpha(alphaOriginal);
            dragCopyObject.SetAlpha(alphaCopy);
            Trigger(onMouseExit);
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if (draggable) {
            dragCopyObject.transform.position = eventData.position;
        }
        Trigger(onDrag);
    }

    /// <summary>
    /// End handlers run before the copy is destroyed. The original's alpha is then set back to 1,
    /// whatever aOriginal was.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData) {
        dragging = false;
        Trigger(onEndDrag);
        if (draggable) {
            Destroy(dragCopyObject);
            gameObject.SetAlpha(1f);
        }
    }

    
    /// <summary>
    /// Fires the delayed single click without a sound. The exit handlers do not run here.
    /// </summary>
    void Update() {
        if (tapCount == 1) {
            tapElapsed += Time.deltaTime;
            if (tapElapsed > tapWait) {
                Trigger(onClick);
                tapElapsed = 0;
                tapCount = 0;
            }
        }
    }
}
