// Engine stand-in: the event system (selection only; no raycasts, nothing is under the pointer).
using System.Collections.Generic;

namespace UnityEngine.EventSystems {

public class EventSystem : MonoBehaviour {
    public static EventSystem current { get; internal set; }
    GameObject selected;

    void OnEnable() => current = this;

    void OnDisable() {
        if (current == this) current = null;
    }

    public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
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
