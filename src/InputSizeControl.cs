/*
 * Caps an input field's text at maxSize characters and shows a counter such as "prefix 5/20
 * sufix". The counter and its box stay hidden until the length reaches minSizeDisplay.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class InputSizeControl : MonoBehaviour
{

    [SerializeField]
    int minSizeDisplay;

    [SerializeField]
    int maxSize = 20;

    [SerializeField]
    string prefix;

    [SerializeField]
    string sufix;

    [SerializeField]
    TMP_InputField input;

    [SerializeField]
    GameObject txSizeBox;

    [SerializeField]
    TextMeshProUGUI txSize;

    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    private void Start()
    {
        this.input.onValueChanged.AddListener(InputChanged);
        UpdateValues();
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
    }

    int GetSize()
    {
        return this.input.text?.Length ?? 0;
    }

    void InputChanged(string newvalue)
    {
        // \p{Cs} matches UTF-16 surrogate units, so each half of a character outside the basic
        // plane becomes "?". An emoji, for example, turns into "??".
        this.input.text = Regex.Replace(this.input.text, @"\p{Cs}", "?");
        // Length counts UTF-16 units, so the limit applies after the replacement above.
        if (GetSize() > maxSize)
        {
            this.input.text = this.input.text.Substring(0, maxSize);
        }
        UpdateValues();
    }

    void UpdateValues()
    {
        if (txSize == null)
        {
            return;
        }
        int size = GetSize();
        List<string> lstText = new List<string>();
        lstText.Add(prefix);
        lstText.Add(size + "/" + maxSize);
        lstText.Add(sufix);
        // Null or empty parts are dropped so no stray spaces appear. A null prefix with sufix
        // "chars" gives "5/20 chars".
        List<string> lstTextOk = lstText.FindAll((string p) =>
        {
            return p != null && p != "";
        });
        this.txSize.text = string.Join(" ", lstTextOk);
        // With minSizeDisplay at its default of 0, the counter is always shown.
        bool visible = size >= this.minSizeDisplay;
        if (this.txSizeBox != null)
        {
            this.txSizeBox.SetActive(visible);
        }
        if (this.txSize != null)
        {
            this.txSize.gameObject.SetActive(visible);
        }
    }

}
