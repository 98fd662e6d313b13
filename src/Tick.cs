using System;
using UnityEngine;

/// <summary>
/// Timer living on a GameObject as a component: it counts only while that object is active and
/// goes away with it. An interval runs its action every period; a timer runs it once and removes
/// itself.
/// </summary>
public class Tick : MonoBehaviour
{
    private float period;
    private float elapsed;
    private bool repeat;
    private bool stopOnTutorials;
    private Action action;

    public static Tick SetInterval(GameObject go, int ms, Action action)
    {
        return Add(go, ms, action, true, false);
    }

    /// <summary>
    /// With stopOnTutorials the count pauses while a tutorial step is showing.
    /// </summary>
    public static Tick SetTimer(GameObject go, int ms, Action action, bool stopOnTutorials)
    {
        return Add(go, ms, action, false, stopOnTutorials);
    }

    private static Tick Add(GameObject go, int ms, Action action, bool repeat, bool stopOnTutorials)
    {
        Tick tick = go.AddComponent<Tick>();
        tick.period = ms / 1000f;
        tick.action = action;
        tick.repeat = repeat;
        tick.stopOnTutorials = stopOnTutorials;
        return tick;
    }

    /// <summary>
    /// Runs the action now; the count goes on as before.
    /// </summary>
    public void Fire()
    {
        action?.Invoke();
    }

    public void Cancel()
    {
        action = null;
        Destroy(this);
    }

    private void Update()
    {
        if (action == null) return;
        if (stopOnTutorials)
        {
            TutorialController tutorial = CanvasController.Tutorial();
            if (tutorial != null && tutorial.visible) return;
        }
        elapsed += Time.deltaTime;
        if (elapsed < period) return;
        elapsed -= period;
        if (repeat)
        {
            action();
            return;
        }
        Action done = action;
        Cancel();
        done();
    }
}
