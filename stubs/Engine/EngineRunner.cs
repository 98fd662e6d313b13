// Engine stand-in: the player loop (stand-in only API: Boot, Frame, RunUntil, Run, Reset).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.InputSystem;

namespace UnityEngine {

public static class EngineRunner {
    internal static List<GameObject> roots = new List<GameObject>();
    internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static List<Object> destroyQueue = new List<Object>();
    static List<Coroutine> coroutines = new List<Coroutine>();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    static MainThreadContext context = new MainThreadContext();
    static Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;
    internal static float time, deltaTime;
    internal static bool quit;
    internal static string pendingScene;
    internal static int mainThread;

    // Resets every engine state, loads the scene table, runs the [RuntimeInitializeOnLoadMethod]
    // methods of the game assembly and loads the first scene. The calling thread is the main thread.
    public static void Boot(string sceneTablePath, string firstScene) {
        Reset();
        SceneLoader.ReadTable(sceneTablePath);
        // Only BeforeSceneLoad and AfterSceneLoad methods are ever invoked; Unity also calls
        // methods of its earlier load types, such as SubsystemRegistration and
        // AfterAssembliesLoaded.
        RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
        SceneLoader.Load(firstScene);
        RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
    }

    // Destroys every object (OnDisable/OnDestroy run) and forgets every engine state.
    public static void Reset() {
        mainThread = Thread.CurrentThread.ManagedThreadId;
        SynchronizationContext.SetSynchronizationContext(context);
        foreach (GameObject root in roots.ToArray()) root.DestroyNow();
        roots.Clear();
        behaviours.Clear();
        destroyQueue.Clear();
        coroutines.Clear();
        context = new MainThreadContext();
        SynchronizationContext.SetSynchronizationContext(context);
        clock.Restart();
        lastFrame = 0;
        time = deltaTime = 0;
        quit = false;
        pendingScene = null;
        SceneLoader.Clear();
        Application.Reset();
        Application.targetFrameRate = -1;
        Screen.Reset();
        QualitySettings.vSyncCount = 1;
        Time.fixedDeltaTime = 0.02f;
        PlayerPrefs.Reload();
        InputState.Reset();
        EventSystems.EventSystem.current = null;
    }

    // One frame: input, Start, FixedUpdate, Update, coroutines, awaited continuations, LateUpdate,
    // then the destroys of the frame and a scene load if one was asked for (and the destroys of its Awake).
    public static void Frame() {
        mainThread = Thread.CurrentThread.ManagedThreadId;
        SynchronizationContext.SetSynchronizationContext(context);
        double now = clock.Elapsed.TotalSeconds;
        deltaTime = (float)Math.Min(now - lastFrame, 0.333);
        lastFrame = now;
        time = (float)now;
        InputState.Update();
        MonoBehaviour[] all = behaviours.ToArray();
        foreach (MonoBehaviour mb in all) {
            if (mb.onEnabled && !mb.started && mb.isActiveAndEnabled) {
                mb.started = true;
                Send(mb, "Start");
            }
        }
        // FixedUpdate runs exactly once per frame, just before Update, and Time.fixedDeltaTime is
        // not read; Unity runs FixedUpdate on its own fixed timestep, zero or several times a
        // frame.
        foreach (string message in new[] { "FixedUpdate", "Update" }) {
            foreach (MonoBehaviour mb in all) if (mb.started && mb.isActiveAndEnabled) Send(mb, message);
        }
        InputState.UpdateInputField();
        foreach (Coroutine co in coroutines.ToArray()) Step(co);
        coroutines.RemoveAll(co => co.done);
        context.RunPending();
        foreach (MonoBehaviour mb in all) if (mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
        DestroyQueued();
        if (pendingScene != null) {
            string scene = pendingScene;
            pendingScene = null;
            SceneLoader.Load(scene);
            // What the new scene's Awake destroyed goes before it ever gets Start, as in the engine.
            DestroyQueued();
        }
    }

    static void DestroyQueued() {
        while (destroyQueue.Count > 0) {
            Object[] doomed = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (Object o in doomed) Object.DestroyImmediate(o);
        }
        behaviours.RemoveAll(mb => mb.destroyed);
    }

    // Runs frames until the condition holds (true) or the timeout passes (false).
    public static bool RunUntil(Func<bool> condition, float timeoutSeconds) {
        var watch = Stopwatch.StartNew();
        while (!condition()) {
            if (watch.Elapsed.TotalSeconds > timeoutSeconds) return false;
            Frame();
            Pace();
        }
        return true;
    }

    // Runs frames until Application.Quit.
    public static void Run() {
        while (!quit) {
            Frame();
            Pace();
        }
    }

    // About 100 frames a second; a posted continuation wakes the loop early.
    static void Pace() {
        // The pace stays near 100 frames a second whatever Application.targetFrameRate and
        // QualitySettings.vSyncCount say, where Unity sets its frame rate from them.
        double left = 0.01 - (clock.Elapsed.TotalSeconds - lastFrame);
        if (left > 0) context.signal.WaitOne(TimeSpan.FromSeconds(left));
    }

    static void RunInitializers(RuntimeInitializeLoadType when) {
        foreach (Type type in SceneLoader.gameAssembly.GetTypes()) {
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attr != null && attr.loadType == when) m.Invoke(null, null);
            }
        }
    }

    #region objects

    internal static void AddRoot(GameObject go) {
        if (!roots.Contains(go)) roots.Add(go);
        go.inScene = true;
        Refresh(go);
    }

    // Brings the lifecycle of every behaviour of the hierarchy in line with its activity.
    internal static void Refresh(GameObject go) {
        foreach (GameObject g in go.SelfAndDescendants().ToArray())
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour mb) Sync(mb);
    }

    internal static void Sync(MonoBehaviour mb) {
        if (mb.destroyed) return;
        if (mb.gameObjectValue.activeInHierarchy) {
            if (!mb.awoken) {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            bool on = mb.enabled && !mb.destroyed && mb.gameObjectValue.activeInHierarchy;
            if (on && !mb.onEnabled) {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            } else if (!on && mb.onEnabled) {
                mb.onEnabled = false;
                Send(mb, "OnDisable");
            }
        } else {
            if (mb.onEnabled) {
                mb.onEnabled = false;
                Send(mb, "OnDisable");
            }
            foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
        }
    }

    internal static void Shutdown(MonoBehaviour mb) {
        if (mb.onEnabled) {
            mb.onEnabled = false;
            Send(mb, "OnDisable");
        }
        if (mb.awoken) Send(mb, "OnDestroy");
        foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
    }

    // Calls a message method of any visibility, declared on the class or inherited.
    static void Send(MonoBehaviour mb, string message) {
        Type type = mb.GetType();
        if (!messages.TryGetValue((type, message), out MethodInfo method)) {
            for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[(type, message)] = method;
        }
        if (method == null) return;
        try {
            method.Invoke(mb, null);
        } catch (TargetInvocationException e) {
            Debug.LogException(e.InnerException);
        }
    }

    #endregion
    #region coroutines

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
        var co = new Coroutine { owner = owner };
        co.stack.Push(routine);
        if (!owner.gameObjectValue.activeInHierarchy) {
            Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
            co.done = true;
            return co;
        }
        Step(co);
        if (!co.done) coroutines.Add(co);
        return co;
    }

    // Yields: null (next frame), an AsyncOperation (until done), a nested IEnumerator.
    static void Step(Coroutine co) {
        if (co.done || co.wait is AsyncOperation op && !op.isDone) return;
        co.wait = null;
        while (co.stack.Count > 0) {
            IEnumerator top = co.stack.Peek();
            try {
                if (!top.MoveNext()) {
                    co.stack.Pop();
                    continue;
                }
            } catch (Exception e) {
                Debug.LogException(e);
                break;
            }
            if (top.Current is IEnumerator nested) {
                co.stack.Push(nested);
                continue;
            }
            // Any other yielded object, such as a Coroutine returned by StartCoroutine, resumes on
            // the next frame; Unity would wait for that coroutine to finish and would wait out
            // yield instructions like WaitForSeconds.
            co.wait = top.Current;
            return;
        }
        co.done = true;
    }

    #endregion

    sealed class MainThreadContext : SynchronizationContext {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal readonly AutoResetEvent signal = new AutoResetEvent(false);

        public override void Post(SendOrPostCallback d, object state) {
            queue.Enqueue((d, state));
            signal.Set();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void RunPending() {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--) {
                try {
                    work.Item1(work.Item2);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}

}
