// Engine stand-in: copies a hierarchy for Instantiate, and says which fields the engine serialises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {

internal static class Cloner {
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

    // Instance fields that are public or [SerializeField], not [NonSerialized], readonly or of a
    // type the engine does not serialise; inherited ones included.
    internal static FieldInfo[] SerializedFields(Type type) {
        if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
        var list = new List<FieldInfo>();
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                if (IsSerializable(f.FieldType)) list.Add(f);
            }
        }
        return fieldCache[type] = list.ToArray();
    }

    internal static bool IsSerializable(Type t) {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
        // An array of arrays, or a list of lists, passes as serialised here; Unity does not
        // serialise jagged arrays or nested lists.
        if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
        // Any non-generic struct counts as serialised here, even without [Serializable], where
        // Unity serialises only its built-in structs and custom ones marked [Serializable].
        if (t.IsValueType) return !t.IsGenericType;
        return !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
    }

    internal static object NewPlain(Type t) {
        return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
    }

    // A detached copy of the hierarchy; references into the original point into the copy.
    internal static GameObject Clone(GameObject source) {
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyTree(source, null, map);
        foreach (var pair in map.ToArray())
            if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
        return copy;
    }

    static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
        var copy = new GameObject(source.name, true);
        copy.activeSelfValue = source.activeSelfValue;
        map[source] = copy;
        foreach (Component c in source.components)
            map[c] = c is Transform ? copy.transform : copy.AddDetached(c.GetType());
        if (parent != null) {
            copy.transform.parentValue = parent;
            parent.children.Add(copy.transform);
        }
        foreach (Transform child in source.transform.children) CopyTree(child.gameObjectValue, copy.transform, map);
        return copy;
    }

    static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth) {
        foreach (FieldInfo f in SerializedFields(source.GetType())) f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
    }

    static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
        switch (v) {
            case null:
                return null;
            case Object o:
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            case string _:
                return v;
            case Array a:
                Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return arr;
            case IList l when v.GetType().IsGenericType:
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in l) list.Add(CopyValue(item, map, depth));
                return list;
        }
        // Past this depth a plain object is shared with the original rather than copied; Unity's
        // own serialisation limit is a depth of 10.
        if (v.GetType().IsValueType || depth > 7) return v;
        object plain = NewPlain(v.GetType());
        CopyFields(v, plain, map, depth + 1);
        return plain;
    }
}

}
