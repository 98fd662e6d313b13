using System;
using System.Collections.Generic;

/// <summary>
/// Value holder with listeners. OnChange listeners run when Set stores a different value, or on
/// every Set when forced; OnSet listeners run on every Set. Two-argument listeners get the new
/// value first and the old one second.
/// </summary>
public class MutableVar<T>
{
    private T content;
    private List<Action<T, T>> changeListeners = new List<Action<T, T>>();
    private List<Action<T, T>> setListeners = new List<Action<T, T>>();

    public MutableVar()
    {
    }

    public MutableVar(T defaultContent)
    {
        content = defaultContent;
    }

    public T Get()
    {
        return content;
    }

    public void Set(T value, bool force = false)
    {
        T old = content;
        content = value;
        // Copies, so a listener may add listeners or stop listening while they run.
        new List<Action<T, T>>(setListeners).ForEach(listener => listener(value, old));
        if (force || !EqualityComparer<T>.Default.Equals(old, value))
            new List<Action<T, T>>(changeListeners).ForEach(listener => listener(value, old));
    }

    /// <summary>
    /// False while the content is null.
    /// </summary>
    public bool Valued()
    {
        return content != null;
    }

    public void OnChange(Action callback)
    {
        changeListeners.Add((value, old) => callback());
    }

    public void OnChange(Action<T> callback)
    {
        changeListeners.Add((value, old) => callback(value));
    }

    public void OnChange(Action<T, T> callback)
    {
        changeListeners.Add(callback);
    }

    public void OnSet(Action<T> callback)
    {
        setListeners.Add((value, old) => callback(value));
    }

    public void OnSet(Action<T, T> callback)
    {
        setListeners.Add(callback);
    }

    public void StopListening()
    {
        changeListeners.Clear();
        setListeners.Clear();
    }
}
