/*
 * Runs tutorial steps one at a time. An incoming event goes to the registered steps, and the first
 * step whose CheckEvent accepts it becomes txStep. Events that arrive while a step is shown wait
 * in a first-in-first-out queue. Closing the current step clears txStep, hides the background and
 * overlay, runs the deferred onDone callbacks and drops steps that report themselves done.
 * StashFlow and RestoreFlow move the queued events aside and later bring them back, and the static
 * Trigger reaches the instance through CanvasController.Tutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using TxTrigger = TutxTrigger;

public class TutorialController : MonoBehaviour
{
    [SerializeField] private GameObject goBackground;
    [SerializeField] private GameObject goOverlay;
    [SerializeField] public List<TutorialStep> steps = new();
    /// <summary>
    /// Static, so callbacks are shared by every controller instance; ResolveOnDone runs them and
    /// then clears the list.
    /// </summary>
    static List<Action> onDone = new();
    public TutorialStep txStep;
    /// <summary>
    /// Events received while a step was visible; TriggerClose(NONE) takes them from the front.
    /// </summary>
    List<TutxTrigger> queueTriggers = new();
    List<TutxTrigger> queueStashed = new();
    private bool verbose;

    void Awake()
    {
        goBackground.SetActive(false);
        goOverlay.SetActive(false);
        // Hides the grandchildren of this object, while its direct children stay active.
        for (int n = 0; n < transform.childCount; n++) {
            Transform child = transform.GetChild(n);
            for (int x = 0; x < child.transform.childCount; x++) {
                child.transform.GetChild(x).gameObject.SetActive(false);
            }
        }
        steps.ForEach(tx => tx.CloseTutorialWindow());
        Log($"TUTORIALS REGISTERED ({steps.Count}): " + string.Join(", ", steps.ConvertAll(tx => tx.tutoCode).ToArray()));
        ShowPendingTutorials();
        RemoveStepsDone();
    }

    public bool visible { get => txStep != null; }

    void RemoveStepsDone()
    {
        // Keeps only the steps whose AlreadyDone is false; the out value is discarded.
        steps = steps.FindAll(st => !st.AlreadyDone(out TutxDoneFor doneFor));
    }
    void ShowPendingTutorials()
    {
        List<string> pending = new(), notused = new();
        steps.ForEach(tx => {
            // Steps with an empty code, or with a non-empty stored TUTORIAL value, are left out of
            // both logged lists.
            if (tx.tutoCode == "") return;
            if (GameData.GetString(DataPrefix.TUTORIAL, tx.tutoCode) != "")
                return;
            if (tx.gameObject.name.Contains("NOTUSED")) {
                notused.Add(tx.tutoCode);
                return;
            }
            pending.Add(tx.tutoCode);
        });
        Warn($"TUTORIALS PENDING ({pending.Count}): " + string.Join(", ", pending));
        Warn($"TUTORIALS NOTUSED ({notused.Count}): " + string.Join(", ", notused));
    }

    public bool IsVisible(string code)
    {
        if ( ! visible) return false;
        if (txStep == null) return false;
        return txStep.tutoCode == code;
    }

    public void ShowBackground(bool flag = true)
    {
        goBackground.SetActive(flag);
    }

    public void ShowOverlay(bool flag = true)
    {
        goOverlay.SetActive(flag);
    }

    public bool CloseGroupTutorial(string prefix)
    {
        TutorialStep tuto = this.txStep;
        if (tuto == null) return false;
        if ( ! tuto.tutoCode.StartsWith(prefix)) return false;
        return tuto.OnClickClose(true);
    }

    public bool TryClosingCurrentTutorial()
    {
        Debug.Log("TryClosingCurrentTutorial()");
        if (visible) {
            txStep.OnClickClose(true);
            return true;
        }
        return false;
    }

    public bool CloseCurrentTutorial(bool triggerClose = true)
    {
        TutorialStep tuto = this.txStep;
        if (tuto == null) return false;
        // txStep is cleared before the callbacks and CloseTx run, so during them visible is false:
        // ExecOnDone runs at once and TriggerEvent is not queued.
        this.txStep = null;
        ResolveOnDone();
        tuto.CloseTx(triggerClose);
        return true;
    }

    public void ResolveOnDone()
    {
        ShowBackground(false);
        ShowOverlay(false);

        onDone.ForEach(callback => callback());
        RemoveStepsDone();
        onDone.Clear();
        ShowPendingTutorials();
    }

    public bool TriggerClose(TxTrigger ev)
    {
        // NONE means "advance": with a queue of [A, B], A is triggered and [B] remains.
        if (ev == TxTrigger.NONE && queueTriggers.Count > 0) {
            ev = queueTriggers[0];
            queueTriggers.RemoveAt(0);
            Log($"queueTriggers is now ${string.Join(", ", queueTriggers)}, triggering {ev}");
        }
        return TriggerEvent(ev);
    }

    static public bool Trigger(TxTrigger ev)
    {
        TutorialController inst = CanvasController.Tutorial();
        return (inst != null) && inst.TriggerEvent(ev);
    }

    public bool TriggerEvent(TxTrigger ev)
    {
        if (ev == TxTrigger.NONE) return false;
        // A step is already shown, so the event is queued and reported as not handled.
        if (visible) {
            queueTriggers.Add(ev);
            return false;
        }
        // Steps are tried in list order, and the first match wins.
        foreach (TutorialStep tx in steps) {
            if (tx.CheckEvent(ev)) {
                this.txStep = tx;
                return true;
            }
        }
        // With no match, the controller resets and pulls the next queued event, and this repeats
        // until a step matches or the queue empties.
        this.txStep = null;
        ResolveOnDone();
        TriggerClose(TxTrigger.NONE);
        return false;
    }

    public void ExecOnDone(Action callback)
    {
        // While a step is shown, the callback waits until ResolveOnDone.
        if (visible) onDone.Add(callback);
        else callback();
    }

    void StashQueue()
    {
        queueStashed.Clear();
        queueStashed.AddRange(queueTriggers);
        queueTriggers.Clear();
    }

    public void StashFlow()
    {
        if (txStep == null) return;
        // The queue is moved aside before the step is closed with false.
        StashQueue();
        txStep.OnClickClose(false);
    }

    public void RestoreFlow()
    {
        // Anything queued since the stash is discarded, and then the first restored event is
        // triggered.
        queueTriggers.Clear();
        queueTriggers.AddRange(queueStashed);
        queueStashed.Clear();
        TriggerClose(TxTrigger.NONE);
    }

    public void CreateAround(GameObject go)
    {
        if (txStep == null) return;
        txStep.CreateAround(go);
    }

    public void OnRefResized()
    {
        if (txStep == null) return;
        // The step may have no tBox, in which case nothing is resized.
        if (txStep.tBox == null) return;
        txStep.tBox.OnRefResized();
    }

    // ------------ Logs

    void Log(string msg)
    {
        // Output appears only when verbose is true.
        if (verbose) Debug.Log(msg);
    }
    void Warn(string msg)
    {
        if (verbose) Debug.LogWarning(msg);
    }
}
