/*
 * Animates a value of type K on a target object over time. Configure it with FromTo, and
 * optionally SetEasing and OnDone, then call Start once before the first Update. Start makes
 * easing linear if none was set and applies the start value. Each Update then advances the elapsed
 * time by one frame and returns true once the animation has finished. Subclasses supply the
 * interpolation in GetValueAt and apply the value in SetValue; the base class only tracks time and
 * completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class DoObject<T, K>
{
    public T obj;
    public string name;

    public K from;
    public K to;
    public bool done;

    /// <summary>
    /// Used when FromTo is never called.
    /// </summary>
    private float duration = 0.5f;

    private List<Action> onDone = new List<Action>();

    private float time;
    private Func<float, float> easing;

    public DoObject(T obj)
    {
        this.obj = obj;
        name = obj.ToString();
    }

    /// <summary>
    /// A null easing is ignored, so an earlier easing or the linear default from Start stays in
    /// place.
    /// </summary>
    public void SetEasing(Func<float, float> easing)
    {
        if (easing != null)
        {
            this.easing = easing;
        }
    }

    public void OnDone(Action action)
    {
        onDone.Add(action);
    }

    public void FromTo(K from, K to, float duration)
    {
        this.from = from;
        this.to = to;
        this.duration = duration;
    }

    public void Start()
    {
        if (easing == null)
        {
            easing = EasingFunctions.Linear;
        }

        SetValue(from);
    }

    public virtual void SetValue(K value)
    {
        // Override
    }

    public virtual K GetValueAt(float pr)
    {
        return default(K);
    }

    public void ForceEnd()
    {
        SetValue(to);
        ExecDone();
    }

    public void ForceStop()
    {
        ExecDone();
    }

    /// <summary>
    /// Callbacks run before done is set, and null entries are skipped.
    /// </summary>
    public virtual void ExecDone()
    {
        onDone.ForEach(action =>
        {
            if (action != null)
            {
                action();
            }
        });
        done = true;
    }

    public bool Update()
    {
        if (done)
        {
            return true;
        }

        this.time += Time.deltaTime;
        // Progress is elapsed time over duration. For example, 0.3 s into a 0.5 s run gives 0.6.
        float pr = this.time / this.duration;
        // Clamping makes the last frame land exactly on the eased value at 1, which the completion
        // check below relies on.
        if (pr > 1)
        {
            pr = 1;
        }
        try
        {
            SetValue(GetValueAt(this.easing(pr)));
        }
        catch (MissingReferenceException)
        {
            ExecDone();
            return true;
        }
        if (pr == 1)
        {
            ExecDone();
            return true;
        }
        return false;
    }
}
