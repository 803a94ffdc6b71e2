using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as a player does, through the example's scenes and commands.</summary>
public static class Play
{
    public static readonly List<string> Log = new List<string>();

    static Play()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.logMessageReceived += (message, stackTrace, type) => Log.Add(message);
    }

    public static void MainMenu()
    {
        EngineHost.Reset();
        Log.Clear();
        Random.InitState(7);
        Scenes.Register();
        EngineHost.LoadFirstScene();
    }

    /// <summary>The main menu, then its start button.</summary>
    public static void Level1()
    {
        MainMenu();
        Do("start");
    }

    /// <summary>Commands as typed into the example, one a line.</summary>
    public static void Do(params string[] commands)
    {
        foreach (string command in commands) Assert.True(Program.Execute(command), command);
    }
}
