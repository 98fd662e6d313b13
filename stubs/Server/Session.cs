// Game-server stand-in: one client connection, and the account logged in through it.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

public class Session : WebSocketBehavior {
    public Account account;

    protected override void OnMessage(MessageEventArgs e) {
        JObject reply;
        lock (GameServer.sync) {
            reply = GameServer.Handle(this, JObject.Parse(e.Data));
        }
        Send(reply.ToString(Formatting.None));
    }

    protected override void OnClose(CloseEventArgs e) {
        lock (GameServer.sync) {
            Logout();
        }
    }

    // A push {route, data}; the socket may be gone already.
    public void Push(string route, JToken data) {
        if (State != WebSocketState.Open) return;
        Send(new JObject { ["route"] = route, ["data"] = data }.ToString(Formatting.None));
    }

    public void Login(Account a) {
        if (a.session != null) {
            a.session.Push("client.kicked", new JObject { ["error"] = "$logged_from_somewhere_else" });
            a.session.Logout();
        }
        account = a;
        a.session = this;
    }

    public void Logout() {
        if (account == null) return;
        account.session = null;
        account = null;
    }
}
