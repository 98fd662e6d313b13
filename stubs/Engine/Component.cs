// Engine stand-in: Component, Behaviour, MonoBehaviour, ScriptableObject and coroutines.
using System;
using System.Collections;

namespace UnityEngine {

public class Component : Object {
    [NonSerialized] internal GameObject gameObjectValue;

    public GameObject gameObject { get { Alive(); return gameObjectValue; } }
    public Transform transform { get { Alive(); return gameObjectValue.transform; } }
    public override string name { get { Alive(); return gameObjectValue.name; } set { Alive(); gameObjectValue.name = value; } }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    internal void DestroyNow() {
        if (destroyed || this is Transform && !gameObjectValue.destroying) return;
        if (this is MonoBehaviour mb) EngineRunner.Shutdown(mb);
        destroyed = true;
        gameObjectValue.components.Remove(this);
    }
}

public class Behaviour : Component {
    [SerializeField] private bool m_Enabled = true;

    public bool enabled {
        get => m_Enabled;
        set {
            if (m_Enabled == value) return;
            m_Enabled = value;
            if (this is MonoBehaviour mb) EngineRunner.Sync(mb);
        }
    }

    public bool isActiveAndEnabled => m_Enabled && !destroyed && gameObjectValue.activeInHierarchy;
}

public class MonoBehaviour : Behaviour {
    // Lifecycle state kept by EngineRunner.
    [NonSerialized] internal bool awoken, onEnabled, started;

    public Coroutine StartCoroutine(IEnumerator routine) => EngineRunner.StartCoroutine(this, routine);
}

public sealed class Coroutine {
    internal MonoBehaviour owner;
    internal System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
    internal bool done;
    internal object wait;
}

public class ScriptableObject : Object {
    /// <summary>
    /// Only constructs the object, where Unity's CreateInstance also sends Awake and OnEnable to
    /// the new ScriptableObject.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

}
