using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit.Sdk;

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

/// <summary>Runs a test under a culture that writes decimals with a comma and groups thousands with a dot, as a phone's locale may.</summary>
class CommaDecimalsAttribute : BeforeAfterTestAttribute
{
    private CultureInfo before;

    public override void Before(MethodInfo methodUnderTest)
    {
        before = CultureInfo.CurrentCulture;
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
    }

    public override void After(MethodInfo methodUnderTest)
    {
        CultureInfo.CurrentCulture = before;
    }
}
