using System;
using System.Threading.Tasks;

/// <summary>
/// Wraps a request. BeforeSend covers the screen with the semi overlay. AfterSend hides it and
/// alerts the error when the reply failed (unless silent), then runs the callbacks; on success the
/// overlay stays for the callbacks to hide.
/// </summary>
public static class WsHelper
{
    public static void BeforeSend(string text)
    {
        CanvasController.Overlay().ShowSemiOverlay(text, true);
    }

    /// <summary>
    /// onDone runs on success and on failure; it reads the status itself.
    /// </summary>
    public static Task AfterSend(this WsGenericData result, Action onDone, string onErrorMessage)
    {
        ShowFailure(result, onErrorMessage);
        onDone?.Invoke();
        return Task.CompletedTask;
    }

    public static Task AfterSend(this WsGenericData result, Action onSuccess, Action onFailure, string onErrorMessage)
    {
        ShowFailure(result, onErrorMessage);
        if (result.status) {
            onSuccess?.Invoke();
        } else {
            onFailure?.Invoke();
        }
        return Task.CompletedTask;
    }

    static void ShowFailure(WsGenericData result, string onErrorMessage)
    {
        if (result.status) {
            return;
        }
        CanvasController.Overlay().HideOverlay();
        if (!result.silent) {
            ModalController.Get().Alert(onErrorMessage, result.error);
        }
    }
}
