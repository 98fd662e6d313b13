/*
 * Base for the pointer components, holding the helpers that build and run their lists of handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GenericPointer : MonoBehaviour {
    
    /// <summary>
    /// With single true, a fresh list holding only action replaces the old list. Otherwise action
    /// is appended, duplicates included.
    /// </summary>
    internal List<Action> Attach(List<Action> actions, Action action, bool single = false) {
        if (actions == null || single) {
            actions = new List<Action>();
        }
        actions.Add(action);
        return actions;
    }

    internal List<Action> Dettach(List<Action> actions, Action action) {
        if (actions == null) {
            actions = new List<Action>();
        }
        actions.Remove(action);
        return actions;
    }
    
    internal void Trigger(List<Action> actions) {
        actions?.ForEach(action => {
            action?.Invoke();
        });
    }
}
