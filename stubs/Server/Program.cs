// Game-server stand-in: the console program. Usage: Server [port] (default 7400).
using System;
using System.Threading;

public static class Program {
    public static void Main(string[] args) {
        int port = GameServer.Start(args.Length > 0 ? int.Parse(args[0]) : 7400);
        Console.WriteLine($"Game-server stand-in listening on ws://127.0.0.1:{port}");
        Console.WriteLine($"Error-report uploads at {GameLogUploads.Start()} (the client's api_url setting)");
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
        GameServer.Stop();
    }
}
