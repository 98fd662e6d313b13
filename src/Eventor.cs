using UnityEngine;
using System;
using System.Collections.Generic;

public class Eventor : Singleton<Eventor> {
    public static Eventor _this;
    /// <summary>
    /// Caches the component from the SingletonCore object. Returns null while that object cannot be
    /// found.
    /// </summary>
    public static Eventor Get() {
        if (_this == null) {
            // This could still be null in some circumstances
            var sc = GameObject.Find("SingletonCore");
            if (sc != null) {
                _this = sc.GetComponent<Eventor>();
            }
        }
        return _this;
    }


    private Dictionary<GameEvent, List<Action<object[]>>> eventListeners = new Dictionary<GameEvent, List<Action<object[]>>>();

    // Registra um listener para um tipo de evento específico
    public void RegisterListener(GameEvent eventType, Action<object[]> listener) {
        if (!eventListeners.ContainsKey(eventType)) {
            eventListeners[eventType] = new List<Action<object[]>>();
        }

        // Re-registering only logs a warning, so a listener runs once per trigger.
        if (!eventListeners[eventType].Contains(listener)) {
            eventListeners[eventType].Add(listener);
        } else {
            Debug.LogWarning($"Listener already registered for event {eventType}");
        }
    }

    // Remove um listener de um tipo de evento específico
    public void UnregisterListener(GameEvent eventType, Action<object[]> listener) {
        if (eventListeners.ContainsKey(eventType)) {
            // Removing a listener that was never registered does nothing.
            eventListeners[eventType].Remove(listener);

            // Remove a entrada se não houver mais listeners
            if (eventListeners[eventType].Count == 0) {
                eventListeners.Remove(eventType);
            }
        }
    }

    // Dispara um evento imediatamente
    public void TriggerEvent(GameEvent eventType, params object[] parameters) {
        // Triggering an event with no listeners does nothing.
        if (eventListeners.ContainsKey(eventType)) {
            // Cria uma cópia da lista para evitar modificação durante a iteração
            var listenersCopy = new List<Action<object[]>>(eventListeners[eventType]);

            foreach (var listener in listenersCopy) {
                // Each listener has its own try, so one failure is logged and the rest still run.
                try {
                    listener.Invoke(parameters);
                } catch (Exception e) {
                    Debug.LogError($"Error triggering event {eventType}: {e.Message}\n{e.StackTrace}");
                }
            }
        }
    }

    // Verifica se há listeners registrados para um evento
    public bool HasListeners(GameEvent eventType) {
        return eventListeners.ContainsKey(eventType) && eventListeners[eventType].Count > 0;
    }

    // Remove todos os listeners de um evento
    public void ClearListeners(GameEvent eventType) {
        if (eventListeners.ContainsKey(eventType)) {
            eventListeners.Remove(eventType);
        }
    }

    // Remove todos os listeners de todos os eventos
    public void ClearAllListeners() {
        eventListeners.Clear();
    }
}
