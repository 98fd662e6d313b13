/*
 * Writes debug lines prefixed with a key that subclasses can override.
 */
using UnityEngine;

public class Logx {
    protected virtual string GetKey() {
        return "LOGX";
    }

    public void Log(string text) {
        Debug.Log($"[{GetKey()}] {text}");
    }
}
