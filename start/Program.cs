// The start: does the engine player's part, loading the first scene and running frames until Application.Quit.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        EngineRunner.Boot(Path.Combine(AppContext.BaseDirectory, "scenes"), "Scenes/Login");
        EngineRunner.Run();
    }
}
