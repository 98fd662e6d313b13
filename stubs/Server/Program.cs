// Game-server stand-in: the console program. Usage: Server [port] (default 7400); the console takes the lines of ServerConsole.
using System;
using System.Threading;

public static class Program {
    public static void Main(string[] args) {
        int port = GameServer.Start(args.Length > 0 ? int.Parse(args[0]) : 7400);
        Console.WriteLine($"Game-server stand-in listening on ws://127.0.0.1:{port}");
        Console.WriteLine($"Error-report uploads at http://127.0.0.1:{port}/upload/gamelogs (the client's default api_url)");
        Console.WriteLine(ServerConsole.Usage);
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) Console.WriteLine(ServerConsole.Run(line));
        }) { IsBackground = true }.Start();
        stop.WaitOne();
        GameServer.Stop();
    }
}

// The operator's lines: everyone online gets a broadcast, or the world alert is set or cleared.
public static class ServerConsole {
    public const string Usage = "Console: broadcast <text> | alert <text> | alert (clears it)";

    // One typed line; returns what the console prints.
    public static string Run(string line) {
        string[] parts = line.Trim().Split(' ', 2);
        string text = parts.Length > 1 ? parts[1].Trim() : "";
        if (parts[0] == "broadcast" && text != "") {
            ChatRoutes.Broadcast(text);
            return "Broadcast sent";
        }
        if (parts[0] == "alert") {
            ChatRoutes.Alert(text == "" ? null : text);
            return text == "" ? "Alert cleared" : "Alert set";
        }
        return Usage;
    }
}
