// Engine stand-in: UnityEngine.Object, the base of every engine object and asset.
using System;

namespace UnityEngine {

public class Object {
    [NonSerialized] internal bool destroyed;
    [NonSerialized] private string objectName = "";

    public virtual string name { get { Alive(); return objectName; } set { Alive(); objectName = value; } }

    // Like the engine: using a destroyed object throws.
    protected internal void Alive() {
        if (destroyed) throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.");
    }

    // Like the engine: a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) {
        bool an = a is null, bn = b is null;
        if (an && bn) return true;
        if (bn) return a.destroyed;
        if (an) return b.destroyed;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    public override bool Equals(object o) => o is Object obj ? this == obj : o == null && destroyed;
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

    public static void Destroy(Object obj) {
        if (obj is null || obj.destroyed) return;
        // GameObjects and components wait in the destroy queue, but any other object is marked
        // destroyed at once, whereas Unity delays every Destroy until after the current frame's
        // Update.
        if (obj is GameObject || obj is Component) EngineRunner.destroyQueue.Add(obj);
        else obj.destroyed = true;
    }

    public static void DestroyImmediate(Object obj) {
        if (obj is GameObject go) go.DestroyNow();
        else if (obj is Component c) c.DestroyNow();
        else if (!(obj is null)) obj.destroyed = true;
    }

    public static void DontDestroyOnLoad(Object target) {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null) go.transform.root.gameObjectValue.keepOnLoad = true;
    }

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
        return Instantiate(original, t => { t.localPosition = position; t.localRotation = rotation; });
    }

    static T Instantiate<T>(T original, Action<Transform> place) where T : Object {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        // Unity also clones other objects, such as ScriptableObjects; this stub returns the
        // original itself.
        if (source == null) return original;
        GameObject copy = Cloner.Clone(source);
        copy.name = source.name + "(Clone)";
        place?.Invoke(copy.transform);
        EngineRunner.AddRoot(copy);
        if (original is GameObject) return copy as T;
        return copy.components[source.components.IndexOf((Component)(Object)original)] as T;
    }
}

}
