// Engine stand-in: Resources (data from JSON files, prefabs from the scene table, art as blank placeholders), assets and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {

public static class Resources {
    static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

    // GameObject: the prefab of that path in the scene table (null if none). ScriptableObject:
    // Resources/<path>.json beside the program, or a blank one; fields still null are filled as the
    // loader fills them (assets get placeholders). Anything else: a blank placeholder.
    public static T Load<T>(string path) where T : Object {
        if (typeof(T) == typeof(GameObject)) return SceneLoader.Prefab(path) as T;
        if (loaded.TryGetValue((typeof(T), path), out Object cached)) return (T)cached;
        T asset;
        if (typeof(ScriptableObject).IsAssignableFrom(typeof(T))) {
            asset = (T)(Object)ScriptableObject.CreateInstance(typeof(T));
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (File.Exists(file)) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            SceneLoader.FillAsset((ScriptableObject)(Object)asset);
        } else {
            asset = (T)Activator.CreateInstance(typeof(T), true);
        }
        asset.name = Path.GetFileName(path);
        loaded[(typeof(T), path)] = asset;
        return asset;
    }

    // A blank sheet of two rows of one cell: the least that the code's two-row sheets slice into.
    public static T[] LoadAll<T>(string path) where T : Object => new[] { Load<T>(path), Load<T>(path) };

    internal static void Clear() => loaded.Clear();
}

public class Sprite : Object {
    public Rect rect => new Rect(0, 0, 256, 256);
}

public class AudioClip : Object { }

public class Texture2D : Object { }

public class Material : Object {
    public void SetColor(string name, Color value) { }
    public void SetFloat(string name, float value) { }
}

// Fields like the engine's serialiser: public or [SerializeField], not [NonSerialized]; no properties.
public static class JsonUtility {
    internal static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
        ContractResolver = new FieldResolver(),
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
    };

    public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

    sealed class FieldResolver : DefaultContractResolver {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            var list = new List<JsonProperty>();
            foreach (FieldInfo f in Cloner.SerializedFields(type)) {
                JsonProperty p = CreateProperty(f, memberSerialization);
                p.Readable = p.Writable = true;
                list.Add(p);
            }
            return list;
        }
    }
}

}
