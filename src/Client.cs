using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;

/// <summary>
/// The connection to the game server, kept across scenes. A request is {id, route, data}, its reply
/// {id, data}, a push {route, data}. The socket thread only queues what arrives; Update handles it
/// on the main thread, so replies resume their callers there and pushes reach the services there.
/// </summary>
public class Client : MonoBehaviour {
    public static GameDB DB;
    public static bool godmode;
    public static GodFlags godflags = new GodFlags();
    public bool connectLocal;
    public MutableVar<int> avgFPS = new MutableVar<int>();

    static Client _this;
    static JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });
    WebSocket ws;
    TaskCompletionSource<bool> opened = new TaskCompletionSource<bool>();
    ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
    Dictionary<int, (string route, float time, TaskCompletionSource<JToken> tcs)> pending = new();
    int lastId;
    int ping = -1;
    bool lost;
    float retryAt = -1;
    int frames;
    float framesFrom;

    public class GodFlags {
        public bool max_range;
    }

    #region SINGLETON

    public static Client Get() {
        if (_this == null) {
            _this = new GameObject("Client").AddComponent<Client>();
        }
        return _this;
    }

    /// <summary>
    /// A scene that brings its own Client keeps the one already running.
    /// </summary>
    private void Awake() {
        if (_this != null && _this != this) {
            Destroy(gameObject);
            return;
        }
        _this = this;
        DontDestroyOnLoad(gameObject);
        connectLocal = GameData.GetBool(DataPrefix.CLIENT, "connect_local", true);
        Connect();
    }

    private void Update() {
        while (inbox.TryDequeue(out Action action)) {
            action();
        }
        if (retryAt >= 0 && Time.time >= retryAt) {
            retryAt = -1;
            Connect();
        }
        CountFPS();
        MyPlayer myPlayer = MyPlayer.Get();
        if (myPlayer.loaded) {
            myPlayer.DeltaRegenUnits(Time.deltaTime);
        }
    }

    private void OnDestroy() {
        Close();
        if (_this == this) {
            _this = null;
        }
    }

    #endregion

    #region CONNECTION

    private int GetPort() {
        return GameData.GetInt(DataPrefix.CLIENT, "port", 7400);
    }

    private string GetServerURL() {
        if (connectLocal) {
            return "ws://127.0.0.1:" + GetPort();
        }
        return GameData.GetString(DataPrefix.CLIENT, "server_url", "ws://localhost:" + GetPort());
    }

    public string GetApiURL() {
        return GameData.GetString(DataPrefix.CLIENT, "api_url", "http://127.0.0.1:" + GetPort());
    }

    public string GetWebsiteURL() {
        return GameData.GetString(DataPrefix.CLIENT, "website_url", "http://127.0.0.1:" + GetPort());
    }

    /// <summary>
    /// Events of a socket that was replaced meanwhile are dropped.
    /// </summary>
    private void Connect() {
        WebSocket socket = new WebSocket(GetServerURL());
        ws = socket;
        socket.Log.Output = (data, file) => { };
        socket.OnOpen += (sender, e) => inbox.Enqueue(() => { if (ws == socket) OnOpened(); });
        socket.OnMessage += (sender, e) => inbox.Enqueue(() => { if (ws == socket) Receive(e.Data); });
        socket.OnClose += (sender, e) => inbox.Enqueue(() => { if (ws == socket) OnClosed(); });
        // the library's own ConnectAsync/CloseAsync rely on delegate BeginInvoke, missing on .NET
        Task.Run(socket.Connect);
    }

    private void Close() {
        WebSocket socket = ws;
        ws = null;
        if (socket != null) {
            Task.Run(socket.Close);
        }
    }

    /// <summary>
    /// The socket counts as open once the server accepted the client's version.
    /// </summary>
    private async void OnOpened() {
        var result = await Request<WsGenericData>("client.connect", new { version = Application.version });
        if (!result.status) {
            CanvasController.Overlay()?.ShowMainStatus("$failed_to_connect", result.error);
            return;
        }
        opened.TrySetResult(true);
        // After a lost connection the server has no session left, so the player logs in again.
        if (lost) {
            lost = false;
            GoLogin();
        }
    }

    private void OnClosed() {
        pending.Clear();
        if (opened.Task.IsCompleted) {
            opened = new TaskCompletionSource<bool>();
            lost = true;
            CanvasController.Overlay()?.ShowDisconnect("_checked_true", "$reconnecting...");
        }
        retryAt = Time.time + 2f;
    }

    public Task WaitOpen() {
        return opened.Task;
    }

    public void ToggleServer() {
        connectLocal = !connectLocal;
        GameData.SetBool(DataPrefix.CLIENT, "connect_local", connectLocal);
        Close();
        opened = new TaskCompletionSource<bool>();
        Connect();
        GoLogin();
    }

    public static bool IsLocal() {
        return Application.isEditor || Debug.isDebugBuild;
    }

    #endregion

    #region MESSAGES

    public Task<JToken> Send(string route, object data = null) {
        int id = ++lastId;
        var tcs = new TaskCompletionSource<JToken>();
        JObject message = new JObject {
            ["id"] = id,
            ["route"] = route,
            ["data"] = data == null ? new JObject() : JToken.FromObject(data, serializer),
        };
        pending[id] = (route, Time.time, tcs);
        Logz.TryLogWs(route, "request", message);
        ws.Send(message.ToString(Formatting.None));
        return tcs.Task;
    }

    public async Task<T> Request<T>(string route, object data = null) {
        JToken reply = await Send(route, data);
        return reply.ToClass<T>();
    }

    private void Receive(string text) {
        JObject message = JObject.Parse(text);
        JToken data = message["data"];
        if (message["id"] == null) {
            string route = (string)message["route"];
            Logz.TryLogWs(route, "push", data);
            Dispatch(route, data);
            return;
        }
        int id = (int)message["id"];
        if (!pending.TryGetValue(id, out var request)) {
            return;
        }
        pending.Remove(id);
        ping = Mathf.RoundToInt((Time.time - request.time) * 1000);
        Logz.TryLogWs(request.route, "reply", data);
        request.tcs.SetResult(data);
    }

    /// <summary>
    /// Each push goes to the service of its topic, the part of the route before the dot.
    /// </summary>
    private void Dispatch(string route, JToken data) {
        string action = route.Substring(route.IndexOf('.') + 1);
        switch (route.Substring(0, route.IndexOf('.'))) {
            case "client": OnPush(action, data); break;
            case "player": PlayerService.OnPush(action, data); break;
            case "world": WorldService.OnPush(action, data); break;
            case "battle": BattleService.OnPush(action, data); break;
            case "party": PartyService.OnPush(action, data); break;
            case "trade": TradeService.OnPush(action, data); break;
            case "chat": ChatService.OnPush(action, data); break;
            case "duel": DuelService.OnPush(action, data); break;
            case "instance": InstanceService.OnPush(action, data); break;
            case "pvp": PVPService.OnPush(action, data); break;
            default: Debug.LogError("Client: no service for push " + route); break;
        }
    }

    private async void OnPush(string action, JToken data) {
        switch (action) {
            case "kicked":
                await ModalController.Get().WaitAlert("$disconnected", (string)data["error"]);
                GoLogin();
                break;
        }
    }

    public string PingFormatted() {
        return ping < 0 ? "-- ms" : ping + " ms";
    }

    private void CountFPS() {
        frames++;
        if (Time.time - framesFrom >= 1f) {
            avgFPS.Set(Mathf.RoundToInt(frames / (Time.time - framesFrom)));
            frames = 0;
            framesFrom = Time.time;
        }
    }

    #endregion

    #region SESSION

    public Task<WsPlayerAuthData> ExecLogin(Hashtable body) {
        return Request<WsPlayerAuthData>("auth.login", body);
    }

    public Task<WsPlayerAuthData> ExecRegister(Hashtable body) {
        return Request<WsPlayerAuthData>("auth.register", body);
    }

    /// <summary>
    /// Besides the player payload, data says whether the account is a GM, the world alert, the
    /// party and the battle the player is in, if any.
    /// </summary>
    public static async Task ApplyPlayerAuth(WsPlayerAuthData result) {
        JToken data = result.data;
        Overlay overlay = CanvasController.Overlay();
        await overlay.FadeOverlay(1, "$logging_in...");

        // god mode first, the player reads it while being built
        godmode = (bool?)data["godmode"] ?? false;
        godflags = data["godflags"]?.ToClass<GodFlags>() ?? new GodFlags();

        overlay.SetOverlayText("$creating_player...");
        MyPlayer myPlayer = MyPlayer.Get();
        myPlayer.CreateFromPlayerAuth(data.ToClass<RawPlayer>());
        myPlayer.world = new WorldData { alert = (string)data["alert"] };
        PartyService.partyData = data["party"]?.ToClass<WsMapPartyData>();
        PartyService.inParty = PartyService.partyData != null;
        GameData.SetBool(DataPrefix.CONNECTION, "auto", true);

        overlay.SetOverlayText("$spawning_player...");
        string battle_id = (string)data["battle_id"];
        if (battle_id != null) {
            myPlayer.GoBattle(battle_id);
            return;
        }
        myPlayer.GoToCurrentMap();
    }

    /// <summary>
    /// Leaves the auto-login flag as it is; the logout flow clears it itself, the reconnect flow
    /// relies on it.
    /// </summary>
    public void ExecLogout() {
        Send("auth.logout");
        GoLogin();
    }

    public void GoLogin() {
        SceneManager.LoadScene("Scenes/Login");
    }

    public static void ForgetLoginData() {
        GameData.DeleteKey(DataPrefix.CONNECTION, "usermail");
        GameData.DeleteKey(DataPrefix.CONNECTION, "password");
        GameData.DeleteKey(DataPrefix.CONNECTION, "auto");
        GameData.SaveData(DataPrefix.CONNECTION);
    }

    #endregion

    #region DB

    /// <summary>
    /// Bundled tables first, then the server's hotfixes over them (asked for when none are given),
    /// then the client strings into the translator.
    /// </summary>
    public static async Task LoadDB(GameDB hotfixes = null) {
        DB = new GameDB();
        await DB.LoadTables();
        if (hotfixes == null) {
            await Get().WaitOpen();
            JToken reply = await Get().Send("client.hotfixes");
            hotfixes = reply["hotfixes"]?.ToClass<GameDB>();
        }
        DB.ApplyHotfixes(hotfixes);
        DB.UpdateTranslator();
    }

    public static void PurgeDB() {
        DB?.PurgeTables();
    }

    public static Version GetVersionFrom(GameVersion version) {
        return new Version(version.ToString().Substring(1).Replace('_', '.'));
    }

    #endregion
}
