// Engine stand-in: UnityEngine.UI controls; they keep what is set and raise their events when invoked.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {

public class Graphic : MonoBehaviour {
    [SerializeField] private Color m_Color = Color.white;
    public Color color { get { Alive(); return m_Color; } set { Alive(); m_Color = value; } }
    public void SetNativeSize() { }
}

public class Image : Graphic {
    [SerializeField] private Sprite m_Sprite;
    public Sprite sprite { get { Alive(); return m_Sprite; } set { Alive(); m_Sprite = value; } }
}

public class Shadow : MonoBehaviour { }

public class Selectable : MonoBehaviour {
    [SerializeField] private bool m_Interactable = true;
    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    public virtual void Select() => EventSystems.EventSystem.current?.SetSelectedGameObject(gameObject);
}

public class Button : Selectable {
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
}

public class Toggle : Selectable {
    public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onValueChanged { get; } = new ToggleEvent();
}

public class Slider : Selectable {
    public class SliderEvent : UnityEvent<float> { }
    [SerializeField] private float m_Value;
    public float minValue;
    public float maxValue = 1;
    public SliderEvent onValueChanged { get; } = new SliderEvent();

    public float value {
        get => m_Value;
        set {
            float v = Mathf.Clamp(value, minValue, maxValue);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }
}

public class LayoutGroup : MonoBehaviour {
    public RectOffset padding = new RectOffset();
}

public class VerticalLayoutGroup : LayoutGroup { }

public class GridLayoutGroup : LayoutGroup {
    public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
    public Vector2 cellSize = new Vector2(100, 100);
    public Vector2 spacing;
    public Constraint constraint;
    public int constraintCount = 2;
}

public class ContentSizeFitter : MonoBehaviour { }

public class CanvasScaler : MonoBehaviour {
    public float scaleFactor = 1;
}

public static class LayoutRebuilder {
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
}

}
