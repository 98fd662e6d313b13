// The start: does the engine player's part, loading the first scene (or the scene named on the command line,
// e.g. Scenes/Tests/TestMonster) and running frames until Application.Quit.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        EngineRunner.Boot(Path.Combine(AppContext.BaseDirectory, "scenes"), args.Length > 0 ? args[0] : "Scenes/Start");
        EngineRunner.Run();
    }
}
