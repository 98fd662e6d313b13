// Engine stand-in: the event system (selection; raycasts hit what the pointer is over, see Pointer.MoveTo).
using System.Collections.Generic;

namespace UnityEngine.EventSystems {

/// <summary>
/// Unlike Unity, RaycastAll ignores the position in eventData and does not clear raycastResults
/// first; it appends the object Mouse.current.over points to, then its ancestors.
/// </summary>
public class EventSystem : MonoBehaviour {
    public static EventSystem current { get; internal set; }
    GameObject selected;

    void OnEnable() => current = this;

    void OnDisable() {
        if (current == this) current = null;
    }

    /// <summary>
    /// Unity also sends deselect and select events here; this stub only stores the object.
    /// </summary>
    public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

    // The object under the pointer, then the objects above it up to its root.
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
        GameObject over = InputSystem.Mouse.current.over;
        if (over == null || !over.activeInHierarchy) return;
        for (Transform t = over.transform; t != null; t = t.parent) raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
    }
}

public class PointerEventData {
    public enum InputButton { Left, Right, Middle }
    public InputButton button;
    public Vector2 position;
    public PointerEventData(EventSystem eventSystem) { }
}

public struct RaycastResult {
    public GameObject gameObject;
}

public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
public interface IDragHandler { void OnDrag(PointerEventData eventData); }
public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

}
