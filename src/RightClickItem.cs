/*
 * One entry in the right-click menu: a button whose label, icon and background are set from
 * strings and whose click runs the current action.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RightClickItem : MonoBehaviour {

    [SerializeField]
    private TextMeshProUGUI txtItem;

    [SerializeField]
    private Image imgButton;

    [SerializeField]
    private Image imgIcon;

    [SerializeField] private Button btnItem;

    private Action onClick;
    
    private void Awake() {
        
    }

    private void OnEnable() {

        
    }

    private void Start() {
        // A single listener forwards to whatever onClick holds at click time, so SetEnabled can
        // swap the action without adding listeners.
        btnItem.onClick.AddListener(delegate { onClick?.Invoke();});
        
    }

    private void OnDisable() {
        
		
    }

    private void OnDestroy() {
        
    }

    public void SetText(string value) {
        txtItem.text = Translator.Translate(value);
    }

    public void SetIcon(string value) {
        imgIcon.sprite = UIX.LoadSprite("UI/Icons/Basic/" + value);
    }
    public void SetColor(string color) {
        // Builds the sprite path from the color name, so "dark" loads UI/Buttons/common_btn_dark.
        imgButton.sprite = UIX.LoadSprite("UI/Buttons/common_btn_" + color);
    }
    
    public void SetEnabled(bool flag, Action action) {
        btnItem.interactable = flag;
        onClick = action;
    }
}
