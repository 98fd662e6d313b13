/*
 * Keeps lists of prebuilt GameObjects per resource path so they can be handed out again instead of
 * being recreated. Setup creates qty instances under one shared wrapper parented to the canvas and
 * records each with its path. Get hands out the first idle instance for a path, or makes a new one
 * through UIX.Add when none is left. Return puts a recorded object back on its path's list,
 * inactive and without a parent. All of this state is static and shared by every caller.
 */
using System.Collections.Generic;
using UnityEngine;

class GoPool {
    private static Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();
    private static List<PoolEntry> entries = new List<PoolEntry>();

    class PoolEntry {
        public string path;
        public GameObject go;
        public PoolEntry(string path, GameObject go) {
            this.path = path;
            this.go = go;
        }
    }

    private static GameObject objWrapper;

    public static void Setup(string path, int qty) {
        if (objWrapper == null) {
            objWrapper = new GameObject { name = "ObjWrapper" };
            objWrapper.transform.SetParent(CanvasController.Get().transform);
        }
        for (int i = 0; i < qty; i++) {
            AddPool(path);
        }
    }

    public static GameObject Get(string path, GameObject parent = null) {
        List<GameObject> pt = GetPool(path);
        if (pt.Count > 0) {
            GameObject pooled = pt[0];
            pt.Remove(pooled);
            if (parent != null) pooled.transform.SetParent(parent.transform);
            return pooled;
        }
        return UIX.Add(path, parent: parent);
    }

    public static void Return(GameObject go) {
        // Find scans every recorded entry. Objects that Get created through the fallback have no
        // entry, so they are ignored here.
        PoolEntry entry = entries.Find(x=>x.go == go);
        if (entry == null) return;
        GetPool(entry.path).Add(go);
        go.SetActive(false);
        go.transform.SetParent(null);
    }

    private static List<GameObject> GetPool(string path) {
        // Creates an empty list the first time a path is seen, so callers never meet a missing
        // key.
        if (!pool.ContainsKey(path)) pool.Add(path, new List<GameObject>());
        return pool[path];
    }

    private static void AddPool(string path) {
        List<GameObject> pt = GetPool(path);
        GameObject go = UIX.Add(path, parent: objWrapper);
        pt.Add(go);
        entries.Add(new PoolEntry(path, go));
    }
}
