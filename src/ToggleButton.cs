/*
 * Checkbox that mirrors its state into selected and also writes it to a settings entry; when
 * bound, it also stores it under a GameData key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class ToggleButton : MonoBehaviour {

    [SerializeField] TextMeshProUGUI txtLabel;
    [SerializeField] ClickPointer pointer;
    [SerializeField] GameObject goCheckBG;
    [SerializeField] GameObject goCheckCheck;
    [SerializeField] public BooleanSetting setting;
    [SerializeField] ToggleButtonType tpButton;

    public MutableVar<bool> selected = new MutableVar<bool>(true);

    DataPrefix vprefix;
    string vkey;

    void Start() {
        pointer.SetOnClick(ToggleValue);
        // A setting of 0 means none is bound, so no stored value is applied.
        if(setting != 0)
            SetChecked(SettingsController.GetSetting(setting));
    }

    public void AttachVar(DataPrefix prefix, string key, bool defvalue) {
        vprefix = prefix;
        vkey = key;
        bool flag = GameData.GetBool(prefix, key, defvalue);
        SetChecked(flag);
        selected.Set(flag);
    }

    void ToggleValue() {
        bool flag = !selected.Get();
        // A click can only turn a radio button on; clicking a checked one does nothing.
        if (!flag && tpButton == ToggleButtonType.RADIOBUTTON) 
            return;
        SetChecked(flag);
    }

    /// <summary>
    /// Writes to GameData only after AttachVar has set both the prefix and the key.
    /// </summary>
    public void SetChecked(bool flag) {
        goCheckCheck.SetActive(flag);
        if(vprefix != 0 && vkey != null)
            GameData.SetBool(vprefix, vkey, flag);
        SettingsController.SetSetting(setting, flag);
        selected.Set(flag);
    }

    /// <summary>
    /// Any non-zero value counts as checked.
    /// </summary>
    public void SetChecked(int flag) {
        SetChecked(flag != 0);
    }

    public void SetLabel(string label) {
        txtLabel.text = Translator.Translate(label);
    }

}
