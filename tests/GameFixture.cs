using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using WebSocketSharp;
using Xunit;

/// <summary>
/// The server stand-in, started once on a free port for every test of the "Engine" collection, and
/// the start of the program as the engine player does it: the scene table, then its first scene, which
/// goes on to Scenes/Login.
/// </summary>
public class GameFixture : IDisposable
{
    public readonly int port;

    public GameFixture()
    {
        port = GameServer.Start(0);
        // The machine's user chose the WASD directions before (a test of that choice asks again).
        GameData.SetInt(DataPrefix.SETTINGS, "wasd_mode", 1);
    }

    public void Dispose()
    {
        GameServer.Stop();
    }

    /// <summary>
    /// Boots the engine on the first scene, and waits until the splash has connected and loaded the
    /// data (after which it has auto-filled the login form).
    /// </summary>
    public void StartGame()
    {
        Boot("Scenes/Start");
        Wait(() => Client.DB != null && Client.DB.map.Count > 0);
        RunFor(0.3f);
    }

    /// <summary>
    /// Boots the engine on that scene, as the start does when given its name, with the client
    /// pointed at the server.
    /// </summary>
    public void Boot(string scene)
    {
        GameData.SetInt(DataPrefix.CLIENT, "port", port);
        GameData.SetBool(DataPrefix.CLIENT, "connect_local", true);
        GameData.SetBool(DataPrefix.CONNECTION, "auto", false);
        Client.DB = null;
        EngineRunner.Boot(Path.Combine(AppContext.BaseDirectory, "scenes"), scene);
    }

    /// <summary>
    /// Logs the account in through the form and waits until its map is loaded and the player can move.
    /// </summary>
    public void Enter(Account a)
    {
        StartGame();
        SubmitLogin(a.email, a.password);
        WaitMap((int)a.core["current_map"]);
    }

    public static void WaitMap(int map_id)
    {
        Wait(() => MapController.Get()?.map_id == map_id && MyPlayer.Get().sprCtrl != null && Controls.Get()?.actionsInput.Player.enabled == true, 15);
    }

    public static void Wait(Func<bool> condition, float timeout = 10)
    {
        Assert.True(EngineRunner.RunUntil(condition, timeout));
    }

    public static void RunFor(float seconds)
    {
        EngineRunner.RunUntil(() => false, seconds);
    }

    /// <summary>
    /// A component of the object at a path from a scene root ("Canvas/Login/btnSubmit"), active or not.
    /// </summary>
    public static T Find<T>(string path)
    {
        string[] parts = path.Split('/', 2);
        Transform t = GameObject.Find(parts[0])?.transform;
        if (t != null && parts.Length > 1) {
            t = t.Find(parts[1]);
        }
        Assert.True(t != null, "no object " + path);
        return t.GetComponent<T>();
    }

    public static void Click(string path)
    {
        Find<UnityEngine.UI.Button>(path).onClick.Invoke();
    }

    /// <summary>
    /// A key held for a while, then let go.
    /// </summary>
    public static void Press(Key key, float seconds = 0.1f)
    {
        Keyboard.current.Press(key);
        RunFor(seconds);
        Keyboard.current.Release(key);
        RunFor(0.1f);
    }

    /// <summary>
    /// The pointer on an item icon: the name in the tooltip it shows (null for none); the pointer
    /// then leaves, which takes the tooltip away.
    /// </summary>
    public static string HoverItem(ItemIcon icon)
    {
        var hover = new PointerEventData(EventSystem.current);
        ((IPointerEnterHandler)icon.hoverPointer).OnPointerEnter(hover);
        ItemTooltip tooltip = null;
        EngineRunner.RunUntil(() => (tooltip = CanvasController.Get().GetComponentInChildren<TemporaryFloatingPanel>()?.GetComponent<ItemTooltip>()) != null, 1);
        string name = tooltip?.transform.Find("txtName").GetComponent<TMPro.TextMeshProUGUI>().text;
        ((IPointerExitHandler)icon.hoverPointer).OnPointerExit(hover);
        RunFor(0.05f);
        Assert.True(tooltip == null, "the tooltip goes with the pointer");
        return name;
    }

    /// <summary>
    /// A quest of a player's saved state, with its one goal at qty.
    /// </summary>
    public static JObject Quest(int quest_id, int goal_id, int qty, bool completed = false)
    {
        int id = GameServer.NextId();
        return new JObject {
            ["core"] = new JObject { ["id"] = id, ["quest_id"] = quest_id, ["completed"] = completed },
            ["progress"] = new JArray(new JObject { ["id"] = GameServer.NextId(), ["player_quest_id"] = id, ["quest_goal_id"] = goal_id, ["qty"] = qty }),
        };
    }

    /// <summary>
    /// The login form as a user fills it: the splash's login button, e-mail, password, submit.
    /// </summary>
    public static void SubmitLogin(string usermail, string password)
    {
        Click("Canvas/Splash/btnLogin");
        RunFor(0.2f);
        Find<TMPro.TMP_InputField>("Canvas/Login/inputEmail").text = usermail;
        Find<TMPro.TMP_InputField>("Canvas/Login/inputPassword").text = password;
        Click("Canvas/Login/btnSubmit");
    }
}

/// <summary>
/// Another user: a connection of its own to the server stand-in, speaking {id, route, data}.
/// </summary>
public class RemotePlayer : IDisposable
{
    readonly WebSocket ws;
    readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> replies = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
    readonly ConcurrentQueue<JObject> pushes = new ConcurrentQueue<JObject>();
    int lastId;

    public RemotePlayer(int port)
    {
        ws = new WebSocket("ws://127.0.0.1:" + port);
        ws.OnMessage += (sender, e) =>
        {
            JObject message = JObject.Parse(e.Data);
            if (message["id"] == null) pushes.Enqueue(message);
            else if (replies.TryRemove((int)message["id"], out var tcs)) tcs.SetResult((JObject)message["data"]);
        };
        ws.Connect();
        // The socket library's server drops a connection whose first message comes while it is
        // still opening it (it calls BeginInvoke, which .NET does not support): wait a moment.
        Thread.Sleep(100);
    }

    public JObject Request(string route, object data = null)
    {
        int rid = ++lastId;
        var tcs = new TaskCompletionSource<JObject>();
        replies[rid] = tcs;
        ws.Send(new JObject { ["id"] = rid, ["route"] = route, ["data"] = JObject.FromObject(data ?? new { }) }.ToString());
        Assert.True(tcs.Task.Wait(5000), route);
        return tcs.Task.Result;
    }

    public JToken WaitPush(string route, float timeout = 10)
    {
        return WaitPush(p => (string)p["route"] == route, timeout);
    }

    /// <summary>
    /// Runs the game's frames until this player got a push that matches; its data, and the
    /// pushes before it are dropped.
    /// </summary>
    public JToken WaitPush(Func<JObject, bool> match, float timeout = 10)
    {
        JObject push = null;
        GameFixture.Wait(() =>
        {
            while (push == null && pushes.TryDequeue(out JObject p)) if (match(p)) push = p;
            return push != null;
        }, timeout);
        return push["data"];
    }

    public void Dispose()
    {
        ws.Close();
    }
}

[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<GameFixture>
{
}
