using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game is full of statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game on the host's scenes and prefabs, with the log kept for reading.
/// </summary>
static class Play
{
    public static StringWriter Log;

    public static void Reset()
    {
        Engine.Reset();
        Scenes.Setup();
        MainMenu.OpenLocationOnStart = string.Empty;
        Log = new StringWriter();
        Console.SetOut(Log);
    }

    public static void Start(string level)
    {
        Reset();
        Application.LoadLevel(level);
        Run(0.1f);
    }

    public static void Run(float seconds)
    {
        for (float time = 0; time < seconds; time += 0.02f)
            Engine.Step(0.02f);
    }

    public static List<Dictionary<string, object>> Tracked(string action)
    {
        return AppMetr.Server.Where(e => e.Key == action).Select(e => e.Value).ToList();
    }

    public static void NoErrors()
    {
        Assert.DoesNotContain("Error", Log.ToString());
        Assert.DoesNotContain("Exception", Log.ToString());
    }
}
