/*
 * Shows a broadcast or an alert message in a single frame. A broadcast always replaces the text,
 * while an alert is stored on the player's world and shown only when no broadcast is open. Closing
 * hides the frame and, if an alert remains, shows an info button that brings the alert back.
 */
using UnityEngine;
using TMPro;

public class BroadcastController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtMessage;
    [SerializeField] private GameObject goFrame;
    [SerializeField] private GameObject goBtnClose;
    [SerializeField] private GameObject goBtnInfo;
    [SerializeField] private ClickPointer pointerClose;
    [SerializeField] private ClickPointer pointerInfo;

    private string broadcast;
    /// <summary>
    /// Read fresh on each access; null when there is no player or world.
    /// </summary>
    private string alert => MyPlayer.Get()?.world?.alert;

    private void Start()
    {
        pointerClose.SetOnClick(OnClickClose);
        pointerInfo.SetOnClick(OnClickInfo);
    }

    public void ShowBroadcast(string message)
    {
        broadcast = message;
        ShowMessage(message);
    }

    private void ShowMessage(string message)
    {
        txtMessage.text = message;
        goFrame.TryForceShow();
        goBtnClose.TryForceShow();
        goBtnInfo.TryHide();
    }

    public void SetAlert(string message)
    {
        MyPlayer.Get().world.alert = message;
        // broadcast stays non-null from ShowBroadcast until the close click, so an open broadcast
        // is not overwritten.
        if (broadcast == null) { ShowMessage(message); }
    }

    public void UnsetAlert()
    {
        MyPlayer.Get().world.alert = null;
        // Clearing the alert hides only the info button; any frame already showing keeps its text.
        goBtnInfo.TryHide();
    }

    public void CheckAlert()
    {
        // If there are any pending alert then we show them.
        if (alert != null) { ShowMessage(alert); }
    }

    private void OnClickClose()
    {
        // Forgetting the broadcast lets later alerts display at once.
        broadcast = null;

        goFrame.TryHide();
        goBtnClose.TryHide();

        if (alert != null)
        {
            goBtnInfo.TryForceShow();
        }
    }

    private void OnClickInfo()
    {
        txtMessage.text = alert;
        goFrame.TryForceShow();
        goBtnClose.TryForceShow();
        goBtnInfo.TryHide();
    }
}
