/*
 * Shows a tutorial identified by its serialized code, either as a full window on the window stack
 * or as an overlay. The overlay appears only while the tutorial is not yet marked done. The done
 * flag lives in PlayerPrefs; Got It sets it and closes, while Back only closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class TutorialBase : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] string code;
    [SerializeField] GameObject goOverlay;
    [SerializeField] GameObject goTopBar;
    [SerializeField] GameObject goBackground;
    [SerializeField] TextMeshProUGUI txtName;
    [SerializeField] Button btnGotIt;
    [SerializeField] Button btnBack;

    void Awake()
    {

    }

    void Start()
    {
        btnGotIt.onClick.AddListener(OnGotItClick);
        btnBack.onClick.AddListener(onBackClick);
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    public void OpenWindow()
    {
        UIX.AddWindowStack(this);

        goOverlay.Hide();
        goBackground.Show();
        goTopBar.Show();
        txtName.text = Translator.Translate("$tuto_title_" + code);

        gameObject.transform.MoveToFront();
        gameObject.ForceShowFast();
    }

    public bool CloseWindow()
    {
        gameObject.TryHide();
        // Returns what removing the window from the stack reports.
        return UIX.RemoveWindowStack(this);
    }

    public void DisplayAsOverlay()
    {
        // Tutorials already done never show as an overlay, while OpenWindow shows them regardless.
        if (!GetDone(code))
        {
            goOverlay.Show();
            goTopBar.Hide();
            goBackground.Hide();
            gameObject.transform.MoveToFront();
            gameObject.ForceShowNormal();
        }
    }

    public static bool GetDone(string code)
    {
        // The key is the code plus "_tutorial_done". Only a stored 1 counts as done, and a missing
        // key reads as 0.
        return PlayerPrefs.GetInt(code + "_tutorial_done", 0) == 1;
    }

    public static void SetDone(string code)
    {
        PlayerPrefs.SetInt(code + "_tutorial_done", 1);
    }

    void OnGotItClick()
    {

        SetDone(code);
        CloseWindow();
    }

    void onBackClick()
    {
        CloseWindow();
    }

    GameObject IClosableWindow.gameObject { get => gameObject; }
}
