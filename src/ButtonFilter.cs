/*
 * Turns the child buttons into a toggle group keyed by each button's object name, keeping the
 * chosen key in the observable filtered value. Clicking the active button clears the value to null
 * and clicking another selects its key. Each change rescales every button's Icon child, to 0.6 for
 * the selected key and 0.3 for the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ButtonFilter : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from child buttons; if two buttons share a name, only the later one is kept.
    /// </summary>
    [SerializeField] private Dictionary<string, Button> buttons = new Dictionary<string, Button>();

    public MutableVar<string> filtered = new MutableVar<string>();

    private void Awake()
    {
        foreach (Button btn in transform.GetComponentsInChildren<Button>())
        {
            SetupButton(btn);
        }

        filtered.OnChange(OnFilterChange);
        // Called once directly so the icons match the starting value before any change fires.
        OnFilterChange(filtered.Get(), null);
    }

    private void OnEnable()
    {
    }

    private void Start()
    {
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
    }

    private void SetupButton(Button btn)
    {
        string key = btn.name;
        buttons[key] = btn;
        // Clicking the active key clears the filter, so at most one key is ever active.
        btn.onClick.AddListener(() => { filtered.Set(key == filtered.Get() ? null : key); });
    }

    public void SetValue(string value)
    {
        filtered.Set(value);
    }

    private void OnFilterChange(string newvalue, string oldvalue)
    {
        foreach (KeyValuePair<string, Button> entry in buttons)
        {
            string key = entry.Key;
            Button btn = entry.Value;
            float scale = key == newvalue ? 0.6f : 0.3f;
            // Each button needs a child named Icon for this lookup.
            btn.transform.Find("Icon").transform.localScale = new Vector3(scale, scale, 1);
        }
    }
}
