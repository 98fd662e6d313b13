// Engine stand-in: UnityEvent, the listener lists of UI controls, invokable from code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {

public class UnityEvent {
    readonly List<Action> listeners = new List<Action>();
    public void AddListener(Action call) => listeners.Add(call);
    /// <summary>
    /// Unlike Unity's UnityEvent, this stub has no RemoveListener and no persistent listeners.
    /// </summary>
    public void Invoke() { foreach (Action a in listeners.ToArray()) a(); }
}

public class UnityEvent<T0> {
    readonly List<Action<T0>> listeners = new List<Action<T0>>();
    public void AddListener(Action<T0> call) => listeners.Add(call);
    public void Invoke(T0 arg0) { foreach (Action<T0> a in listeners.ToArray()) a(arg0); }
}

public class UnityEvent<T0, T1, T2> {
    readonly List<Action<T0, T1, T2>> listeners = new List<Action<T0, T1, T2>>();
    public void AddListener(Action<T0, T1, T2> call) => listeners.Add(call);
    public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (Action<T0, T1, T2> a in listeners.ToArray()) a(arg0, arg1, arg2); }
}

}
