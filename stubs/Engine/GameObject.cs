// Engine stand-in: GameObject, a named node of the scene holding a Transform and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

public sealed class GameObject : Object {
    [NonSerialized] internal List<Component> components = new List<Component>();
    [NonSerialized] internal bool activeSelfValue = true;
    [NonSerialized] internal bool keepOnLoad;
    // True on a root that belongs to the running scene (not a prefab kept by the loader).
    [NonSerialized] internal bool inScene;
    [NonSerialized] internal bool destroying;
    [NonSerialized] private Transform transformValue;

    /// <summary>
    /// Unity names such an object "New Game Object"; this stub names it "GameObject".
    /// </summary>
    public GameObject() : this("GameObject") { }

    public GameObject(string name) : this(name, false) {
        EngineRunner.AddRoot(this);
    }

    // A node built by the loader or the cloner: not in the scene until added.
    internal GameObject(string name, bool detached) {
        this.name = name;
        // Every object gets a RectTransform here, where Unity gives a plain Transform to an object
        // not built as UI.
        transformValue = new RectTransform();
        transformValue.gameObjectValue = this;
        components.Add(transformValue);
    }

    public Transform transform { get { Alive(); return transformValue; } }
    public GameObject gameObject => this;
    public bool activeSelf => activeSelfValue;

    public bool activeInHierarchy {
        get {
            for (Transform t = transformValue; t != null; t = t.parentValue) {
                if (!t.gameObjectValue.activeSelfValue) return false;
                if (t.parentValue == null) return t.gameObjectValue.inScene;
            }
            return false;
        }
    }

    public void SetActive(bool value) {
        Alive();
        if (activeSelfValue == value) return;
        activeSelfValue = value;
        EngineRunner.Refresh(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type) {
        Alive();
        Component c = AddDetached(type);
        if (c is MonoBehaviour added) EngineRunner.Sync(added);
        return c;
    }

    internal Component AddDetached(Type type) {
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObjectValue = this;
        components.Add(c);
        if (c is MonoBehaviour mb) EngineRunner.behaviours.Add(mb);
        return c;
    }

    public T GetComponent<T>() {
        Alive();
        foreach (Component c in components) if (c is T t && !c.destroyed) return t;
        return default;
    }

    public Component GetComponent(Type type) {
        Alive();
        foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
        return null;
    }

    public bool TryGetComponent<T>(out T component) {
        component = GetComponent<T>();
        return component != null;
    }

    public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

    // As in the engine, the object's own component is found even when the object is inactive.
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponents<T>().Concat(GetComponentsInChildren<T>(includeInactive)).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
        var list = new List<T>();
        Collect(this, includeInactive, list);
        return list.ToArray();
    }

    static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
        if (!includeInactive && !go.activeInHierarchy) return;
        list.AddRange(go.GetComponents<T>());
        foreach (Transform child in go.transformValue.children.ToArray()) Collect(child.gameObjectValue, includeInactive, list);
    }

    // Finds an active object by name, or by a path "a/b" from a root.
    public static GameObject Find(string name) {
        string[] parts = name.TrimStart('/').Split('/');
        foreach (GameObject root in EngineRunner.roots.ToArray()) {
            if (parts.Length > 1) {
                if (root.name != parts[0]) continue;
                Transform t = root.transformValue.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObjectValue.activeInHierarchy) return t.gameObject;
                continue;
            }
            GameObject found = FindActive(root, name);
            if (found != null) return found;
        }
        return null;
    }

    static GameObject FindActive(GameObject go, string name) {
        if (!go.activeSelfValue || go.destroyed) return null;
        if (go.name == name) return go;
        foreach (Transform child in go.transformValue.children.ToArray()) {
            GameObject found = FindActive(child.gameObjectValue, name);
            if (found != null) return found;
        }
        return null;
    }

    // Every object of this hierarchy, parents before children.
    internal IEnumerable<GameObject> SelfAndDescendants() {
        yield return this;
        foreach (Transform child in transformValue.children.ToArray())
            foreach (GameObject go in child.gameObjectValue.SelfAndDescendants()) yield return go;
    }

    internal void DestroyNow() {
        if (destroyed || destroying) return;
        Transform parent = transformValue.parent;
        GameObject[] all = SelfAndDescendants().ToArray();
        foreach (GameObject go in all) go.destroying = true;
        bool wasActive = activeInHierarchy;
        activeSelfValue = false;
        if (wasActive) EngineRunner.Refresh(this);
        foreach (GameObject go in all)
            foreach (Component c in go.components.ToArray()) c.DestroyNow();
        foreach (GameObject go in all) go.destroyed = true;
        if (parent != null) parent.children.Remove(transformValue);
        transformValue.parentValue = null;
        EngineRunner.roots.Remove(this);
    }
}

}
