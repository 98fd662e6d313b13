/*
 * A single context menu, created on demand from a prefab under Canvas, that opens at a screen
 * position, a grid cell, the mouse or another object. It holds a list of RightClickItem buttons.
 * Opening and closing register it with the UIX window stack, and each item closes the menu before
 * running its own action.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RightClickMenuController :  MonoBehaviour, IClosableWindow {
    
    GameObject IClosableWindow.gameObject => this.gameObject;

    private static bool waitingClick = false;
    private static float dtWait;
    private static float dtWaitTime = 0.2f; 
    private static RightClickMenuController _this;
    

    /// <summary>
    /// OnDestroy clears _this, so a call after the menu is destroyed builds a new one from the
    /// prefab.
    /// </summary>
    public static RightClickMenuController Get() {
        if (_this == null) {
            GameObject gObj = UIX.Add("Prefabs/UI/Menu/RightClickMenu", true, GameObject.Find("Canvas"));
            _this = gObj.GetComponent<RightClickMenuController>();
            gObj.SetActive(true);
        }
        return _this;
    }

    private void Awake() {
        _this = this;
    }

    private void OnDestroy() {
        _this = null;
    }
    
    public void OpenWindow(Vector3 position) {
        waitingClick = false;
        gameObject.transform.MoveToFront();
        gameObject.ForceShowFast();
        gameObject.transform.position = position;
        AudioController.Get().PlayUISound(UISoundCode.PANEL_OPEN);
        UIX.AddWindowStack(this);
    }

    public void OpenWindow() {
        
    }

    public bool CloseWindow() {
        waitingClick = false;
        // The close sound plays only when the menu is showing, so RequestClose on a hidden menu
        // stays silent.
        if (gameObject.activeSelf) {
            AudioController.Get().PlayUISound(UISoundCode.PANEL_CLOSE);    
        }
        
        gameObject.TryHide();
        return UIX.RemoveWindowStack(this);
    }

    public static void RequestClose() {
        if (_this == null) {
            return;
        }
        _this.CloseWindow();
    }

    public void ShowAtCell(Vector3Int cell) {
        Vector3 pos = UIX.GetCellCamPos(cell);
        // Offsets the menu 50 units right and 50 units up from the cell's camera position.
        pos.x += 50f;
        pos.y += 50f;
        OpenWindow(pos);
    }
    
    public void ShowAtMouse() {
        ShowAtMouse(0, 0);
    }
    
    public void ShowAtMouse(int addx, int addy) {
        var mp = Mouse.current.position.ReadValue();
        mp.x += addx;
        mp.y += addy;
        OpenWindow(mp);
    }
    
    public void ShowAtGameObject(GameObject gRef) {
        var rec = UIX.GetPositionInCanvas(gRef);
        // Uses the third entry of the array that GetPositionInCanvas returns as the menu's
        // position.
        Vector3 pos = new Vector3(rec[2].x, rec[2].y, 0f);
        OpenWindow(pos);
    }
    
    public void ResetItems() {
        GameObject g = gameObject;
        if (g == null) {
            return;
        }
        g.transform.Empty();
    }

    public GameObject AddItem(string label, string icon, System.Action action, bool enabled = true, string color = "dark") {
        GameObject gBtn = UIX.Add("Prefabs/UI/Menu/RightClickItem", true, this.gameObject);
        RightClickItem rcitem = gBtn.GetComponent<RightClickItem>();
        rcitem.SetText(label);
        rcitem.SetIcon(icon);
        rcitem.SetColor(color);
        
        // CloseWindow runs before the action, so an action that opens the menu again leaves it
        // open.
        rcitem.SetEnabled(enabled, delegate() {
            CloseWindow();
            action.Invoke();
        });
        return gBtn;
    }

    /// <summary>
    /// While waitingClick is set, dtWait builds up each frame, and the menu closes once it reaches
    /// 0.2 seconds.
    /// </summary>
    private void Update() {
        if (waitingClick) {
            dtWait += Time.deltaTime;
            if (dtWait >= dtWaitTime) {
                CloseWindow();
            }
        }
    }
}
