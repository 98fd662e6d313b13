/*
 * Hooks drag pointers so that a drop callback runs only when a drag ends with the mouse over one
 * of the serialized drop-area objects. The check is a UI raycast at the current mouse position.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class DragAndDropControl : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> dropAreas = new List<GameObject>();

    public void RegisterPointer(DragPointer dragPointer, System.Action onDropCallback, bool single = false)
    {
        dragPointer.ConfigDragCopy(0.5f, 1f);
        dragPointer.SetOnEndDrag(() => {
            if (IsOverDropArea())
            {
                onDropCallback();
            }
        }, single);
    }
    
    private bool IsOverDropArea()
    {
        var pointerEventData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };
        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, raycastResults);

        // A hit counts only when its exact GameObject is in dropAreas, so a hit on a child of a
        // drop area does not match.
        return raycastResults.Exists(r => dropAreas.Contains(r.gameObject));
    }
}
