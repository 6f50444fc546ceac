/*
 * Polls the Android Bluetooth SPP server held in Main once every 60 frames and, when it has data,
 * fetches a string array whose first element names a test. The matching branch parses the rest
 * into that test's static parameter object in Main, asks the server to clear its data and loads
 * the test's scene. The mfssvep and gabor branches also copy eye offsets and direction into Main's
 * statics. Start reads those statics after a scene load to place this object at the left or right
 * eye position.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AndroidBluetoothSppListener : MonoBehaviour {
	/// <summary>
	/// Base world positions for the two eye views; the calibrated offsets received over Bluetooth
	/// are added to these, so with Y defaults of zero the Y position comes from the offset alone.
	/// </summary>
	private const float DEFAULT_LEFT_X_POS_OFFSET = -6.65f;
	private const float DEFAULT_LEFT_Y_POS_OFFSET = 0.00f;
	private const float DEFAULT_RIGHT_X_POS_OFFSET = 6.65f;
	private const float DEFAULT_RIGHT_Y_POS_OFFSET = 0.00f;

	/// <summary>
	/// Counts frames between polls; it starts at 0, so the very first Update polls at once.
	/// </summary>
	int _framecounter;

    bool hasReceivedData;
    string[] args;


    // Use this for initialization
    void Start () {
        // string.Compare treats null as less than any string, so while Main.stimuliDirection is
        // unset neither branch runs and the object keeps its scene position; only exact lower-case
        // "left" or "right" moves it.
        if (string.Compare("left", Main.stimuliDirection) == 0) {
            TranslateLeftEye(Main.leftEyeXPosOffset, Main.leftEyeYPosOffset);
        }
        else if (string.Compare("right", Main.stimuliDirection) == 0) {
            TranslateRightEye(Main.rightEyeXPosOffset, Main.rightEyeYPosOffset);
        }
	}
	
	
	// Update is called once per frame
	void Update () {
        // Post-increment tests the old value: the first call sees 0 and polls, the reset below
        // sets 1, later calls see 1 to 59 and return, and the one seeing 60 polls again, so
        // polling happens on every 60th frame.
        if (_framecounter++ % 60 != 0)
            return;

        _framecounter = 1; //no worries about overflow

        hasReceivedData = Main.bluetoothSppServer.Call<bool>("HasData");

        if (hasReceivedData)
        {
            print("Received data!");

            // args[0] selects the test, and the meaning of every later position depends on that
            // name, as each branch below reads it.
            args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
            print("args received: " + args);

         
            for (int i = 0; i < args.Length; i++)
            {
                print("args[" + i + "]: " + args[i]);
            }

            // Exact, case-sensitive match. A name matching none of the four branches changes no
            // parameters, loads no scene and skips ClearData, which is called only inside a
            // matched branch.
            if (string.Compare(args[0], "mfssvep") == 0)
            {
                print("Getting MFSSVEP param...");

                // mfssvep layout: 1 file name, 2 epoch seconds, 3 and 4 min and max resting
                // seconds, 5 repeat count, 6 direction, 7 calibrate flag, 8 ring count, 9 to 11
                // encoded arrays, 12 frame count, 13 refresh rate, 14 brightness, 15 to 18 left X,
                // left Y, right X, right Y offsets. Fewer than 19 elements throws
                // IndexOutOfRangeException partway, after earlier fields are already written.
                Main.mfssvepParam.RecordingFileName = args[1];
                Main.mfssvepParam.EpochDurationSec = int.Parse(args[2]);
                // Floats use the invariant culture, so "2.5" reads as 2.5 even on a device whose
                // locale uses a decimal comma; int.Parse and bool.Parse here use the current
                // culture.
                Main.mfssvepParam.RestingDurationMinSec = float.Parse(args[3], CultureInfo.InvariantCulture);
                Main.mfssvepParam.RestingDurationMaxSec = float.Parse(args[4], CultureInfo.InvariantCulture);
                Main.mfssvepParam.RepeatCount = int.Parse(args[5]);
                Main.mfssvepParam.StimuliDirection = args[6];
                
                // bool.Parse accepts "true" or "false" in any letter case and throws
                // FormatException otherwise, which ends this Update before ClearData and the scene
                // load.
                Main.mfssvepParam.IsCalibrateInterpupilDistance = bool.Parse(args[7]);

                Main.mfssvepParam.totalRingNum = int.Parse(args[8]);
                print("Decoding totalSectorNumInEachRing...: " + args[9]);
                Main.mfssvepParam.totalSectorNumInEachRing = StringHelper.decodeArrayToInt(args[9]);
                print("Decoding ringAngle...: " + args[10]);
                Main.mfssvepParam.ringAngle = StringHelper.decodeArrayToInt(args[10]);
                Main.mfssvepParam.freqPerRingPerSector = StringHelper.decodeArrayToFloat(args[11]);

                Main.mfssvepParam.totalFramesNumber = int.Parse(args[12]);
                Main.mfssvepParam.ScreenRefreshRate = float.Parse(args[13], CultureInfo.InvariantCulture);
                Main.mfssvepParam.stimuliBrightness = int.Parse(args[14]);

                Main.mfssvepParam.LeftEyeXPosOffset = float.Parse(args[15], CultureInfo.InvariantCulture);
                Main.mfssvepParam.LeftEyeYPosOffset = float.Parse(args[16], CultureInfo.InvariantCulture);
                Main.mfssvepParam.RightEyeXPosOffset = float.Parse(args[17], CultureInfo.InvariantCulture);
                Main.mfssvepParam.RightEyeYPosOffset = float.Parse(args[18], CultureInfo.InvariantCulture);


                for (int i = 0; i < Main.mfssvepParam.totalSectorNumInEachRing.Length; i++)
                {
                    print("totalSectorNumInEachRing[" + i + "]: " + Main.mfssvepParam.totalSectorNumInEachRing[i]);
                }

                for (int i = 0; i < Main.mfssvepParam.ringAngle.Length; i++)
                {
                    print("ringAngle[" + i + "]: " + Main.mfssvepParam.ringAngle[i]);
                }

               
                for (int i = 0; i < Main.mfssvepParam.freqPerRingPerSector.Length; i++)
                {
                    print("freqPerRingPerSector[" + i + "]: " + Main.mfssvepParam.freqPerRingPerSector[i]);
                }


                //save configuration to static vars
                Main.leftEyeXPosOffset = Main.mfssvepParam.LeftEyeXPosOffset;
                // Start reads these statics, so a listener in the loaded scene positions itself
                // from the offsets and direction just received.
                Main.leftEyeYPosOffset = Main.mfssvepParam.LeftEyeYPosOffset;
                Main.rightEyeXPosOffset = Main.mfssvepParam.RightEyeXPosOffset;
                Main.rightEyeYPosOffset = Main.mfssvepParam.RightEyeYPosOffset;
                Main.stimuliDirection = Main.mfssvepParam.StimuliDirection;

                //clear data before loading new scene!!
                Main.bluetoothSppServer.Call("ClearData");

                print("Loading mfssvep scene...");
                // A single-mode load replaces the current scene once it completes; the parameter
                // objects and statics set above are what carry over.
                SceneManager.LoadScene("level01"); //load MFSSVEP

            }
            else if (string.Compare(args[0], "contrast_sensitivity_gabor") == 0)
            {
                print("Getting Contrast Sensitivity param...");

                // contrast_sensitivity_gabor layout: 1 to 7 as for mfssvep, then 8 to 11 the four
                // eye offsets, 12 cpd and 13 orientation, so at least 14 elements are needed.
                Main.contrastGaborParam.RecordingFileName = args[1];
                Main.contrastGaborParam.EpochDurationSec = int.Parse(args[2]);
                Main.contrastGaborParam.RestingDurationMinSec = float.Parse(args[3], CultureInfo.InvariantCulture);
                Main.contrastGaborParam.RestingDurationMaxSec = float.Parse(args[4], CultureInfo.InvariantCulture);
                Main.contrastGaborParam.RepeatCount = int.Parse(args[5]);
                Main.contrastGaborParam.StimuliDirection = args[6];
                Main.contrastGaborParam.IsCalibrateInterpupilDistance = bool.Parse(args[7]);

                Main.contrastGaborParam.LeftEyeXPosOffset = float.Parse(args[8], CultureInfo.InvariantCulture);
                Main.contrastGaborParam.LeftEyeYPosOffset = float.Parse(args[9], CultureInfo.InvariantCulture);
                Main.contrastGaborParam.RightEyeXPosOffset = float.Parse(args[10], CultureInfo.InvariantCulture);
                Main.contrastGaborParam.RightEyeYPosOffset = float.Parse(args[11], CultureInfo.InvariantCulture);

                Main.contrastGaborParam.cpd = float.Parse(args[12], CultureInfo.InvariantCulture);
                Main.contrastGaborParam.orientation = float.Parse(args[13], CultureInfo.InvariantCulture);


                //save configuration to static vars
                Main.leftEyeXPosOffset = Main.contrastGaborParam.LeftEyeXPosOffset;
                Main.leftEyeYPosOffset = Main.contrastGaborParam.LeftEyeYPosOffset;
                Main.rightEyeXPosOffset = Main.contrastGaborParam.RightEyeXPosOffset;
                Main.rightEyeYPosOffset = Main.contrastGaborParam.RightEyeYPosOffset;
                Main.stimuliDirection = Main.contrastGaborParam.StimuliDirection;
                print("Orientation: " + Main.contrastGaborParam.orientation);

                //clear data before loading new scene!!
                Main.bluetoothSppServer.Call("ClearData");

                print("Loading gabor scene...");
                SceneManager.LoadScene("gabor-canvas"); //load Contrast Sensitivity
            }
            else if (string.Compare(args[0], "mfssvep_validate") == 0)
            {

                // mfssvep_validate layout: 1 direction, 2 calibrate flag, 3 to 6 the four eye
                // offsets. This branch and phone_dial fill only their own parameter object, not
                // Main's offset and direction statics, so Start in the next scene sees values left
                // by an earlier command.
                Main.mfssvepValidateParam.StimuliDirection = args[1];
                Main.mfssvepValidateParam.IsCalibrateInterpupilDistance = bool.Parse(args[2]);

                Main.mfssvepValidateParam.LeftEyeXPosOffset = float.Parse(args[3], CultureInfo.InvariantCulture);
                Main.mfssvepValidateParam.LeftEyeYPosOffset = float.Parse(args[4], CultureInfo.InvariantCulture);
                Main.mfssvepValidateParam.RightEyeXPosOffset = float.Parse(args[5], CultureInfo.InvariantCulture);
                Main.mfssvepValidateParam.RightEyeYPosOffset = float.Parse(args[6], CultureInfo.InvariantCulture);

                //clear data before loading new scene!!
                Main.bluetoothSppServer.Call("ClearData");

                print("Loading mfssvep validate scene...");
                SceneManager.LoadScene("android-mfssvep-validate"); //mfssvep validate

            }
            else if (string.Compare(args[0], "phone_dial") == 0)
            {
                // Same seven-element layout as mfssvep_validate.
                Main.phoneDialParam.StimuliDirection = args[1];
                Main.phoneDialParam.IsCalibrateInterpupilDistance = bool.Parse(args[2]);

                Main.phoneDialParam.LeftEyeXPosOffset = float.Parse(args[3], CultureInfo.InvariantCulture);
                Main.phoneDialParam.LeftEyeYPosOffset = float.Parse(args[4], CultureInfo.InvariantCulture);
                Main.phoneDialParam.RightEyeXPosOffset = float.Parse(args[5], CultureInfo.InvariantCulture);
                Main.phoneDialParam.RightEyeYPosOffset = float.Parse(args[6], CultureInfo.InvariantCulture);

                //clear data before loading new scene!!
                Main.bluetoothSppServer.Call("ClearData");

                print("Loading phone dial scene...");
                SceneManager.LoadScene("android_phonedial_80px_scaledToTablet"); //phone dial scene

            }

        }
	} //end of Update()




    /// <summary>
    /// Sets an absolute world position, not a relative move: xPos 0.5 gives x = 0.5 + (-6.65) =
    /// -6.15, and z is reset to 0.
    /// </summary>
    private void TranslateLeftEye(float xPos, float yPos) {
        Vector3 pos = new Vector3(xPos + DEFAULT_LEFT_X_POS_OFFSET, yPos + DEFAULT_LEFT_Y_POS_OFFSET, 0);
        gameObject.transform.position = pos;
    }

    /// <summary>
    /// Mirrors TranslateLeftEye around the right default, e.g. xPos -0.5 gives x = 6.15.
    /// </summary>
    private void TranslateRightEye(float xPos, float yPos) {
        Vector3 pos = new Vector3(xPos + DEFAULT_RIGHT_X_POS_OFFSET, yPos + DEFAULT_RIGHT_Y_POS_OFFSET, 0);
        gameObject.transform.position = pos;
    }
}
