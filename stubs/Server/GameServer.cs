// Game-server stand-in, not the real server: plain in-memory state that lets the client's code run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

// Marks a static method `JObject Name(Session session, JObject data)` as the handler of a route
// "<topic>.<action>". Each topic keeps its routes in a file of its own (AuthRoutes.cs, WorldRoutes.cs...).
[AttributeUsage(AttributeTargets.Method)]
public class RouteAttribute : Attribute {
    public string route;
    public RouteAttribute(string route) { this.route = route; }
}

// Shared state and helpers: the game data, the accounts, the route table, replies and pushes.
// Every handler runs under `sync`, one message at a time.
public static class GameServer {
    public static readonly object sync = new object();
    public static string version;
    public static List<Account> accounts = new List<Account>();
    static Dictionary<string, Func<Session, JObject, JObject>> routes;
    static Dictionary<string, JArray> tables = new Dictionary<string, JArray>();
    static HttpServer server;
    static int lastId = 1000;

    // Starts listening on 127.0.0.1 (the WebSocket at "/", the error-report uploads over HTTP); port 0
    // takes a free one. Returns the port.
    public static int Start(int port = 0) {
        if (port == 0) {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        lock (sync) {
            routes = typeof(GameServer).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RouteAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<RouteAttribute>().route,
                    m => (Func<Session, JObject, JObject>)Delegate.CreateDelegate(typeof(Func<Session, JObject, JObject>), m));
            tables.Clear();
            version = (string)JObject.Parse(File.ReadAllText(DataPath("Resources/DB/map.json")))["version"];
            accounts = ReadData("accounts.json").Select(a => Account.FromData((JObject)a)).ToList();
        }
        server = new HttpServer(IPAddress.Loopback, port);
        server.AddWebSocketService<Session>("/");
        // The socket library would ping every session each minute and drop one whose pong takes over
        // a second (a busy machine): a player stays connected until its client closes.
        server.KeepClean = false;
        server.OnPost += (sender, e) => GameLogUploads.Receive(e);
        server.Start();
        return port;
    }

    public static void Stop() {
        server?.Stop();
        server = null;
    }

    #region data

    static string DataPath(string file) {
        return Path.Combine(AppContext.BaseDirectory, file);
    }

    // The rows of a DB table of the game (src/Resources/DB/<name>.json).
    public static JArray Table(string name) {
        if (!tables.TryGetValue(name, out JArray rows)) {
            rows = (JArray)JObject.Parse(File.ReadAllText(DataPath($"Resources/DB/{name}.json")))["rows"];
            tables[name] = rows;
        }
        return rows;
    }

    // A data file of the stand-in itself (stubs/Server/Data/<file>).
    public static JToken ReadData(string file) {
        return JToken.Parse(File.ReadAllText(DataPath("ServerData/" + file)));
    }

    public static int NextId() {
        return ++lastId;
    }

    #endregion

    #region messages

    // A request {id, route, data} gets {id, data}. Routes other than client.* and auth.* need a
    // logged-in player.
    internal static JObject Handle(Session session, JObject message) {
        string route = (string)message["route"];
        JObject data = message["data"] as JObject ?? new JObject();
        JObject reply;
        if (!routes.TryGetValue(route, out var handler)) {
            reply = Fail("$unknown_route@" + route);
        } else if (session.account == null && !route.StartsWith("client.") && !route.StartsWith("auth.")) {
            reply = Fail("$not_logged_in");
        } else {
            reply = handler(session, data);
        }
        return new JObject { ["id"] = message["id"], ["data"] = reply };
    }

    public static JObject Ok(object fields = null) {
        JObject reply = fields == null ? new JObject() : JObject.FromObject(fields);
        reply["status"] = true;
        return reply;
    }

    public static JObject Fail(string error, object fields = null) {
        JObject reply = fields == null ? new JObject() : JObject.FromObject(fields);
        reply["status"] = false;
        reply["error"] = error;
        return reply;
    }

    public static IEnumerable<Account> Online() {
        return accounts.Where(a => a.session != null);
    }

    public static void PushToMap(int map_id, string route, JToken data, Account except = null) {
        foreach (Account a in Online().Where(a => a != except && a.MapId == map_id).ToList()) {
            a.session.Push(route, data);
        }
    }

    #endregion
}
