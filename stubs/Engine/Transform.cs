// Engine stand-in: Transform and RectTransform (every object carries a RectTransform; rotation is kept, not applied).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

public class Transform : Component, IEnumerable {
    [NonSerialized] internal Transform parentValue;
    [NonSerialized] internal List<Transform> children = new List<Transform>();
    [SerializeField] private Vector3 m_LocalPosition;
    [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
    [SerializeField] private Vector3 m_LocalScale = new Vector3(1, 1, 1);

    public Vector3 localPosition { get { Alive(); return m_LocalPosition; } set { Alive(); m_LocalPosition = value; } }
    public Quaternion localRotation { get { Alive(); return m_LocalRotation; } set { Alive(); m_LocalRotation = value; } }
    public Vector3 localScale { get { Alive(); return m_LocalScale; } set { Alive(); m_LocalScale = value; } }

    public Transform parent {
        get => parentValue;
        set => SetParent(value);
    }

    public Transform root => parentValue == null ? this : parentValue.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public int GetSiblingIndex() => parentValue == null ? EngineRunner.roots.IndexOf(gameObjectValue) : parentValue.children.IndexOf(this);

    public void SetSiblingIndex(int index) {
        if (parentValue == null) return;
        parentValue.children.Remove(this);
        parentValue.children.Insert(Math.Max(0, Math.Min(index, parentValue.children.Count)), this);
    }

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

    public Vector3 position {
        get => parentValue == null ? localPosition : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPosition);
        set {
            if (parentValue == null) { localPosition = value; return; }
            Vector3 s = parentValue.lossyScale, d = value - parentValue.position;
            localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }
    }

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays) {
        if (parent == parentValue) return;
        Vector3 world = position;
        bool wasInScene = root.gameObjectValue.inScene;
        if (parentValue != null) parentValue.children.Remove(this);
        else {
            EngineRunner.roots.Remove(gameObjectValue);
            gameObjectValue.inScene = false;
        }
        parentValue = parent;
        if (parent != null) parent.children.Add(this);
        else if (wasInScene) EngineRunner.AddRoot(gameObjectValue);
        if (worldPositionStays) position = world;
        EngineRunner.Refresh(gameObjectValue);
    }

    // Finds a child by name, or a descendant by path "a/b"; inactive ones too.
    public Transform Find(string path) {
        Transform t = this;
        foreach (string part in path.Split('/')) {
            Transform next = null;
            foreach (Transform child in t.children) {
                if (child.gameObjectValue.name == part) { next = child; break; }
            }
            if (next == null) return null;
            t = next;
        }
        return t;
    }

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
}

public class RectTransform : Transform {
    public enum Axis { Horizontal, Vertical }

    public Vector2 anchoredPosition;
    public Vector2 sizeDelta = new Vector2(100, 100);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);

    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

    public void SetSizeWithCurrentAnchors(Axis axis, float size) {
        if (axis == Axis.Horizontal) sizeDelta.x = size;
        else sizeDelta.y = size;
    }

    public void GetWorldCorners(Vector3[] corners) {
        Rect r = rect;
        Vector3 p = position;
        corners[0] = p + new Vector3(r.x, r.y, 0);
        corners[1] = p + new Vector3(r.x, r.y + r.height, 0);
        corners[2] = p + new Vector3(r.x + r.width, r.y + r.height, 0);
        corners[3] = p + new Vector3(r.x + r.width, r.y, 0);
    }
}

}
