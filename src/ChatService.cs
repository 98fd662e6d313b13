using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Chat lines and the server's broadcasts and world alerts. Channels are "1" (map), "2" (global)
/// and "p" (party). Routes are "chat.*".
/// </summary>
public static class ChatService {

    static Task<T> Request<T>(string action, object data = null) {
        return Client.Get().Request<T>("chat." + action, data);
    }

    public static void UnsetData() {
        ChatHistory.Clear();
    }

    public static Task<WsGenericData> Send(string channel, string message) {
        return Request<WsGenericData>("send", new { channel, message });
    }

    /// <summary>
    /// Null in a scene whose canvas has no broadcast frame.
    /// </summary>
    static BroadcastController Broadcast() {
        CanvasController canvas = CanvasController.Get();
        return canvas == null ? null : canvas.GetComponentInChildren<BroadcastController>(true);
    }

    #region PUSH

    public static void OnPush(string action, JToken data) {
        switch (action) {
            case "message":
                Player player = new Player();
                player.CreateFromJson(data["player"]);
                ChatController.AddFromPlayer(player, (string)data["channel"], (string)data["message"]);
                break;
            case "broadcast":
                Broadcast()?.ShowBroadcast((string)data["message"]);
                break;
            case "alert":
                Broadcast()?.SetAlert((string)data["message"]);
                break;
            case "unsetAlert":
                Broadcast()?.UnsetAlert();
                break;
        }
    }

    #endregion
}
