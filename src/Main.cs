/*
 * Holds the state shared by every scene: the Android activity object used to call the Bluetooth
 * SPP server, the eye offsets and stimulus direction, and one static parameter object per test.
 * Start keeps the screen awake, obtains the activity, initialises the server and switches to a
 * blank scene. The listener then polls the server and fills these statics before loading a test
 * scene. Static fields survive scene loads, which is what lets values written in one scene reach
 * the next.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Main : MonoBehaviour {
	/// <summary>
	/// Set in Start; any Call on it before then throws NullReferenceException.
	/// </summary>
	public static AndroidJavaObject bluetoothSppServer;

	public static float leftEyeXPosOffset = 0;
    public static float leftEyeYPosOffset = 0;

    public static float rightEyeXPosOffset = 0;
    public static float rightEyeYPosOffset = 0;

    /// <summary>
    /// Null until a command sets it; the listener's Start compares it to "left" and "right".
    /// </summary>
    public static string stimuliDirection;


    bool hasReceivedData;
    string[] args;



    /// <summary>
    /// The array fields stay null until an mfssvep command fills them.
    /// </summary>
    public class MfssvepParam : BaseParam {
        public int totalRingNum;
        public int[] totalSectorNumInEachRing;
        public int[] ringAngle;
        public float[] freqPerRingPerSector;

        public int totalFramesNumber;
        public int stimuliBrightness;
    }

    public class ContrastSensitivityGaborParam : BaseParam {
        public float cpd;
        public float orientation;
    }

    public class MfssvepValidateParam : BaseParam {

    }

    public class PhoneDialParam : BaseParam {

    }

    /// <summary>
    /// Created once and reused: each command overwrites the fields it carries. Fields it does not
    /// carry, such as ScreenRefreshRate for the gabor test, keep earlier or default values.
    /// </summary>
    public static ContrastSensitivityGaborParam contrastGaborParam = new ContrastSensitivityGaborParam();
    public static MfssvepParam mfssvepParam = new MfssvepParam();
    public static MfssvepValidateParam mfssvepValidateParam = new MfssvepValidateParam();
    public static PhoneDialParam phoneDialParam = new PhoneDialParam();

    // Use this for initialization
    void Start () {
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // set never sleep (prevent sleep)

        // Uses the current Unity activity itself as the server object. InitBluetoothSppServer,
        // HasData, GetVisualStimuliParam and ClearData are all called on it by name.
        bluetoothSppServer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        
        // The init result is only logged; Start goes on to the blank scene whether it is true or
        // false.
        bool initResult = Main.bluetoothSppServer.Call<bool> ("InitBluetoothSppServer");
        print ("init bluetooth spp server result: " + initResult);
        
        print ("Loading Blank placeholder scene...");
        // Loading Blank in single mode leaves the scene holding this object, so this setup does
        // not run again unless that scene is loaded again.
        SceneManager.LoadScene ("Blank"); //load blank scene so our param is not overwritten & reset
    }
	
  
    /// <summary>
    /// Poll counter for UpdateObsolete, using the same every-60th-frame scheme as the listener.
    /// </summary>
    private int _framecounter;

    void UpdateObsolete()
    {
        if (_framecounter++ % 60 != 0)
            return;

        _framecounter = 1; //no worries about overflow

        hasReceivedData = Main.bluetoothSppServer.Call<bool>("HasData");

        if (hasReceivedData)
        {
            print("Received data!");

            args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
            print("args received: " + args);

            for (int i = 0; i < args.Length; i++)
            {
                print("args[" + i + "]: " + args[i]);
            }

            if (string.Compare(args[0], "mfssvep") == 0)
            {
                print("Getting MFSSVEP param...");

                // In this layout mfssvep reads elements 1 to 6 and then 11 to 17, not 7 to 10.
                // Floats here are parsed with the current culture.
                mfssvepParam.RecordingFileName = args[1];
                mfssvepParam.EpochDurationSec = int.Parse(args[2]);
                mfssvepParam.RestingDurationMinSec = int.Parse(args[3]);
                mfssvepParam.RestingDurationMaxSec = int.Parse(args[4]);
                mfssvepParam.RepeatCount = int.Parse(args[5]);
                mfssvepParam.StimuliDirection = args[6];
                
                mfssvepParam.totalFramesNumber = int.Parse(args[11]);
                mfssvepParam.ScreenRefreshRate = float.Parse(args[12]);
                mfssvepParam.stimuliBrightness = int.Parse(args[13]);

                mfssvepParam.LeftEyeXPosOffset = float.Parse(args[14]);
                mfssvepParam.LeftEyeYPosOffset = float.Parse(args[15]);
                mfssvepParam.RightEyeXPosOffset = float.Parse(args[16]);
                mfssvepParam.RightEyeYPosOffset = float.Parse(args[17]);

                print("Loading mfssvep scene...");
                SceneManager.LoadScene("level01"); //load MFSSVEP
            }
            else if (string.Compare(args[0], "contrast_sensitivity_gabor") == 0)
            {
                print("Getting Contrast Sensitivity param...");

                // Gabor layout here: 1 to 6 as above, and cpd at 7.
                contrastGaborParam.RecordingFileName = args[1];
                contrastGaborParam.EpochDurationSec = int.Parse(args[2]);
                contrastGaborParam.RestingDurationMinSec = int.Parse(args[3]);
                contrastGaborParam.RestingDurationMaxSec = int.Parse(args[4]);
                contrastGaborParam.RepeatCount = int.Parse(args[5]);
                contrastGaborParam.StimuliDirection = args[6];
                contrastGaborParam.cpd = float.Parse(args[7]);

                //clear data before loading new scene!!
                Main.bluetoothSppServer.Call("ClearData");

                print("Loading gabor scene...");
                SceneManager.LoadScene("gabor"); //load Contrast Sensitivity
            }

        }
    } //end of UpdateObsolete()
}



/// <summary>
/// Fields common to every test's parameters, behind plain get/set properties with no checks.
/// Numbers start at 0, strings at null and the calibrate flag at false.
/// </summary>
public class BaseParam {
    /// <summary>
    /// Resting durations are floats, so fractional seconds such as 2.5 can be stored; the listener
    /// parses them as floats.
    /// </summary>
    private float restingDurationMinSec;
    private float restingDurationMaxSec;
    private int epochDurationSec;
    private string stimuliDirection;
    private int repeatCount;
    private string recordingFileName;
    private float screenRefreshRate;
    private bool isCalibrateInterpupilDistance = false;

    private float leftEyeXPosOffset;
    private float leftEyeYPosOffset;
    private float rightEyeXPosOffset;
    private float rightEyeYPosOffset;

    public float RestingDurationMinSec {
        get { return restingDurationMinSec; }
        set { restingDurationMinSec = value; }
    }

    public float RestingDurationMaxSec {
        get { return restingDurationMaxSec; }
        set { restingDurationMaxSec = value; }
    }

    public string StimuliDirection {
        get { return stimuliDirection; }
        set { stimuliDirection = value; }
    }

    public int EpochDurationSec {
        get { return epochDurationSec; }
        set { epochDurationSec = value; }
    }

    public int RepeatCount {
        get { return repeatCount; }
        set { repeatCount = value; }
    }

    public string RecordingFileName {
        get { return recordingFileName; }
        set { recordingFileName = value; }
    }

    public float ScreenRefreshRate {
        get { return screenRefreshRate; }
        set { screenRefreshRate = value; }
    }

    public bool IsCalibrateInterpupilDistance {
        get { return isCalibrateInterpupilDistance; }
        set { isCalibrateInterpupilDistance = value; }
    }

    public float LeftEyeXPosOffset {
        get { return leftEyeXPosOffset; }
        set { leftEyeXPosOffset = value; }
    }

    public float LeftEyeYPosOffset {
        get { return leftEyeYPosOffset; }
        set { leftEyeYPosOffset = value; }
    }

    public float RightEyeXPosOffset {
        get { return rightEyeXPosOffset; }
        set { rightEyeXPosOffset = value; }
    }

    public float RightEyeYPosOffset {
        get { return rightEyeYPosOffset; }
        set { rightEyeYPosOffset = value; }
    }
}
