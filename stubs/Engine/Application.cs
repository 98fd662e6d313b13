// Engine stand-in: Application, Debug, Time, Screen, QualitySettings, Cursor, Input, PlayerPrefs and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {

public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    /// <summary>
    /// Fixed values: isEditor is always false and version always "0.1.0", where Unity reports
    /// whether it runs in the editor and the project's version setting.
    /// </summary>
    public static bool isEditor => false;
    public static bool isPlaying => true;
    public static string version => "0.1.0";
    public static int targetFrameRate = -1;

    public static void Quit() => EngineRunner.quit = true;

    /// <summary>
    /// Only logs the URL, where Unity's OpenURL opens it with the system's handler.
    /// </summary>
    public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

    internal static void Reset() => logMessageReceived = null;

    // Like the engine, only messages logged on the main thread are raised.
    internal static void Raise(string condition, string stackTrace, LogType type) {
        if (System.Threading.Thread.CurrentThread.ManagedThreadId == EngineRunner.mainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}

public static class Debug {
    public static bool isDebugBuild => true;

    public static void Log(object message) => Write(message, LogType.Log);
    public static void Log(object message, Object context) => Write(message, LogType.Log);
    public static void LogWarning(object message) => Write(message, LogType.Warning);
    public static void LogError(object message) => Write(message, LogType.Error);

    internal static void LogException(Exception exception) {
        Console.Error.WriteLine(exception);
        Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
    }

    static void Write(object message, LogType type) {
        string text = message?.ToString() ?? "Null";
        if (type == LogType.Log) Console.WriteLine(text);
        else Console.WriteLine(type + ": " + text);
        Application.Raise(text, Environment.StackTrace, type);
    }
}

public static class Time {
    public static float time => EngineRunner.time;
    public static float deltaTime => EngineRunner.deltaTime;
    public static float fixedDeltaTime = 0.02f;
}

public static class Screen {
    public static int width { get; private set; }
    public static int height { get; private set; }
    public static FullScreenMode fullScreenMode;

    public static void SetResolution(int width, int height, FullScreenMode mode) {
        Screen.width = width;
        Screen.height = height;
        fullScreenMode = mode;
    }

    public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

    internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
}

public static class QualitySettings {
    public static int vSyncCount = 1;
}

public static class Cursor {
    /// <summary>
    /// Does nothing, where Unity replaces the mouse cursor with the texture.
    /// </summary>
    public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
}

public static class Input {
    public static Vector3 mousePosition => InputSystem.Mouse.current.position.ReadValue();
}

// Kept as JSON in PlayerPrefs.json in the working folder.
public static class PlayerPrefs {
    const string file = "PlayerPrefs.json";
    static Dictionary<string, int> ints;

    public static int GetInt(string key, int defaultValue = 0) {
        Load();
        return ints.TryGetValue(key, out int v) ? v : defaultValue;
    }

    public static void SetInt(string key, int value) {
        Load();
        ints[key] = value;
        // Writes the file on every SetInt, where Unity keeps changes in memory until
        // PlayerPrefs.Save or quit; only int values are stored here.
        File.WriteAllText(file, JsonConvert.SerializeObject(ints));
    }

    static void Load() {
        if (ints == null) ints = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(file)) : new Dictionary<string, int>();
    }

    internal static void Reload() => ints = null;
}

public class MissingReferenceException : Exception {
    public MissingReferenceException(string message) : base(message) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute : Attribute {
    public RangeAttribute(float min, float max) { }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class CreateAssetMenuAttribute : Attribute {
    public string fileName { get; set; }
    public string menuName { get; set; }
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
    public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
    public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    public RuntimeInitializeLoadType loadType { get; }
}

}
