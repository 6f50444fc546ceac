using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Runs the player's own scenes with frames stepped and no pacing, reading what they print.</summary>
static class Play
{
    private static readonly StringWriter output = new StringWriter();

    static Play()
    {
        Scenes.Register();
        Console.SetOut(output);
        Engine.LoadScene("main");
        Engine.Step();
    }

    public static string Output
    {
        get { return output.ToString(); }
    }

    /// <summary>Loads a scene in a fresh working folder, with no message waiting and nothing printed yet.</summary>
    public static void Start(string scene)
    {
        string folder = Path.Combine(Path.GetTempPath(), "stimuli-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        Scenes.Phone.ClearData();
        output.GetStringBuilder().Clear();
        Engine.LoadScene(scene);
    }

    public static void Send(string line)
    {
        Scenes.Route(line);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>Steps frames until the condition holds, at most the given number.</summary>
    public static void Until(Func<bool> condition, int limit)
    {
        for (int i = 0; i < limit && !condition(); i++)
        {
            Engine.Step();
        }
    }

    public static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    public static IEnumerable<T> All<T>(string name)
    {
        return Engine.scene.Where(o => o.name == name).SelectMany(o => o.components.OfType<T>());
    }
}
