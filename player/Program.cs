// The player: does the engine's part of starting the app. It registers the Bluetooth SPP stand-in
// as Unity's current activity and a builder for each scene, hands each line of standard input to
// the phone (or, for a "key" line, to Input for one frame), and runs frames from "main", or from
// the scene named on the command line, until standard input ends.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

Scenes.Register();
BlockingCollection<string> lines = new BlockingCollection<string>();
// ReadLine blocks, so input is read on its own thread and frames keep running while it waits;
// CompleteAdding at the end of input lets the loop below stop once every queued line has been
// taken.
new Thread(() =>
{
    for (string line; (line = System.Console.ReadLine()) != null;)
    {
        lines.Add(line);
    }
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

// Register must have run first, because this looks the builder up directly; a scene name given on
// the command line that has no builder throws here, before any frame runs.
Engine.LoadScene(args.Length > 0 ? args[0] : "main");
Stopwatch frameClock = Stopwatch.StartNew();
while (!lines.IsCompleted)
{
    // Drains lines until none is left or a key line has been routed, so a key line's keys are held
    // for exactly the next Step; for "start", "key Space" and "stop" queued together, frame one
    // gets start and Space, and stop waits for frame two.
    while (lines.TryTake(out string line) && !Scenes.Route(line))
    {
    }
    Engine.Step();
    int frameRate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
    // At 60 frames a second the budget is 1000 / 60 = 16 ms in integer division, less the time
    // spent draining and stepping; a 5 ms frame sleeps 11 ms, and a frame over budget gives a
    // negative wait that is clamped to zero.
    int wait = 1000 / frameRate - (int)frameClock.ElapsedMilliseconds;
    Thread.Sleep(System.Math.Max(wait, 0));
    frameClock.Restart();
}

public static class Scenes
{
    public static readonly BluetoothSppActivity Phone = new BluetoothSppActivity();

    /// <summary>A "key" line presses its keys for the next frame and returns true; any other line goes to the phone.</summary>
    public static bool Route(string line)
    {
        // A blank or all-space line gives no words and is dropped with false, so draining goes on.
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return false;
        }
        if (words[0] != "key")
        {
            Phone.Receive(line);
            return false;
        }
        for (int i = 1; i < words.Length; i++)
        {
            // Each word must be a KeyCode name spelled as in the enum; a word that names none
            // makes Enum.Parse throw, and nothing on this path catches it.
            Input.Press(System.Enum.Parse<KeyCode>(words[i]));
        }
        return true;
    }

    public static void Register()
    {
        // Wraps this same Phone as currentActivity, so Call on the object that GetStatic returns
        // runs Phone's public method of that name by reflection.
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").SetStatic("currentActivity", new AndroidJavaObject(Phone));
        Engine.RegisterScene("main", () => new GameObject("Main").AddComponent<Main>());
        Engine.RegisterScene("Blank", () => new GameObject("AndroidBluetoothSppListener").AddComponent<AndroidBluetoothSppListener>());
        Engine.RegisterScene("level01", () =>
        {
            Pie(new GameObject("Canvas")).AddComponent<PieGraph>().wedgePrefab = GameObject.Prefab("wedge").AddComponent<Image>();
            Sprite("photosensor_patch").AddComponent<PhotosensorPatch>();
        });
        Engine.RegisterScene("gabor-canvas", Gabor);
        Engine.RegisterScene("gabor", Gabor);
        Engine.RegisterScene("gabor-calibration", () =>
        {
            GameObject patch = Sprite("gabor_patch");
            // The components share one GameObject, so GetComponent from either one finds the
            // other, and the order they are added is the order of their Start and Update calls.
            patch.AddComponent<GaborCalibration>();
            patch.AddComponent<PositionDisplay>();
            GameObject photosensor = Sprite("photosensor_patch");
            photosensor.AddComponent<PhotosensorPatch>();
            photosensor.AddComponent<PhotosensorCalibration>();
        });
        Engine.RegisterScene("android-mfssvep-validate", () =>
        {
            GameObject writer = new GameObject("UITextWriter");
            writer.AddComponent<UITextWriter>();
            // Becomes a child of the writer at zero local position, so GetComponentInChildren
            // called on the writer reaches it.
            new GameObject("Text").AddComponent<Text>().transform.SetParent(writer.transform, false);
            new GameObject("Countdown").AddComponent<Text>();
            PieGraphMfssvepValidate pie = Pie(new GameObject("Canvas")).AddComponent<PieGraphMfssvepValidate>();
            pie.totalRingNum = 4;
            pie.totalSectorNumArr = new int[] { 8, 8, 8, 8 };
            pie.ringAngle = new float[] { 55, 40, 25, 10 };
            pie.wedgePrefab = GameObject.Prefab("wedge").AddComponent<Image>();
            pie.RedCenterCrosshairPrefab = RedPrefab("red_center_crosshair").AddComponent<Crosshair>();
            pie.RedCenterDotPrefab = RedPrefab("red_center_dot").AddComponent<Crosshair>();
            pie.PeripheralTargetPrefabs = new PeripheralTarget[] { RedPrefab("peripheral_target_0").AddComponent<PeripheralTarget>(), RedPrefab("peripheral_target_1").AddComponent<PeripheralTarget>() };
        });
        Engine.RegisterScene("android_phonedial_80px_scaledToTablet", () =>
        {
            GameObject canvas = new GameObject("Canvas");
            for (int digit = 1; digit <= 9; digit++)
            {
                GameObject number = Sprite("digit_" + digit + "_2deg");
                number.transform.SetParent(canvas.transform, false);
                number.AddComponent<Number>();
            }
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            manager.Frequency = new float[] { 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            manager.restingDuration = 2;
            manager.epochDuration = 5;
            manager.totalEpoch = 3;
        });
        Engine.RegisterScene("FPSDisplay", () => new GameObject("FPSDisplay").AddComponent<FPSDisplay>());
        Engine.RegisterScene("LSLTest", () => new GameObject("LSLTest").AddComponent<LSLTest>());
    }

    private static void Gabor()
    {
        Sprite("gabor_patch_bg").AddComponent<GaborControllerBg>();
        Sprite("photosensor_patch").AddComponent<PhotosensorPatch>();
        GameObject patch = Sprite("gabor_patch");
        patch.AddComponent<GaborFlicker>();
        patch.AddComponent<GaborController>();
    }

    /// <summary>
    /// Returns the child, not the canvas, so the callers' components land on the pie.
    /// </summary>
    private static GameObject Pie(GameObject canvas)
    {
        GameObject pie = new GameObject("pie");
        pie.transform.SetParent(canvas.transform, false);
        return pie;
    }

    private static GameObject Sprite(string name)
    {
        GameObject sprite = new GameObject(name);
        sprite.AddComponent<SpriteRenderer>();
        return sprite;
    }

    /// <summary>
    /// Kept out of the scene, so only copies made with Instantiate start or update.
    /// </summary>
    private static GameObject RedPrefab(string name)
    {
        GameObject prefab = GameObject.Prefab(name);
        prefab.AddComponent<SpriteRenderer>().color = Color.red;
        return prefab;
    }
}
