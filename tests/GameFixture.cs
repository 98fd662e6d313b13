using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The server stand-in, started once on a free port for every test of the "Engine" collection, and
/// the start of the program as the engine player does it: the scene table, then Scenes/Login.
/// </summary>
public class GameFixture : IDisposable
{
    public readonly int port;

    public GameFixture()
    {
        port = GameServer.Start(0);
    }

    public void Dispose()
    {
        GameServer.Stop();
    }

    /// <summary>
    /// Boots the engine on Scenes/Login with the client pointed at the server, and waits until the
    /// splash has connected and loaded the data (after which it has auto-filled the login form).
    /// </summary>
    public void StartGame()
    {
        GameData.SetInt(DataPrefix.CLIENT, "port", port);
        GameData.SetBool(DataPrefix.CLIENT, "connect_local", true);
        GameData.SetBool(DataPrefix.CONNECTION, "auto", false);
        Client.DB = null;
        EngineRunner.Boot(Path.Combine(AppContext.BaseDirectory, "scenes"), "Scenes/Login");
        Wait(() => Client.DB != null && Client.DB.map.Count > 0);
        RunFor(0.3f);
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
}

[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<GameFixture>
{
}
