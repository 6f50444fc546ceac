/*
 * Runs the multi-frequency pie stimulus: rings of wedge images each turn white or black per frame
 * from their own pattern array, while a photosensor patch follows a separate fixed-frequency
 * pattern. Start reads the layout, frequencies and timings from Main.mfssvepParam, builds the
 * wedges in MakePie, assigns their patterns in InitMfssvep and places the canvas for one eye.
 * Update handles Bluetooth commands, then steps a frame-counted state machine that alternates REST
 * and STIMULI. ChangeState rewinds and blanks all wedges whenever STIMULI ends and counts epochs
 * on entry. After the configured number of epochs the component reports stop and loads the Blank
 * scene.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PieGraph : MonoBehaviour
{
    /// <summary>
    /// Starts in REST, so the first epoch is preceded by a full rest period.
    /// </summary>
    private State mState = State.REST;
    enum State
    {
        CALIBRATE_INTERPUPIL_DISTANCE, IDLE, REST, STIMULI
    }

    private const float FULL_CIRCLE_DEGREE = 360f;

    public int FPS = 60;

    /// <summary>
    /// These three defaults are overwritten in Start from Main.mfssvepParam.
    /// </summary>
    private int STIMULI_DURATION_SEC = 5;
    private int REST_DURATION_SEC = 1;
    private int STIMULI_TOTAL_EPOCH = 5;
    public int PHOTOSENSOR_FREQ_HZ = 30;

    #region xPosOffset, yPosOffset
    private readonly float DEFAULT_LEFT_X_POS_OFFSET = -6.65f;
    private readonly float DEFAULT_LEFT_Y_POS_OFFSET = 0;

    private readonly float DEFAULT_RIGHT_X_POS_OFFSET = 6.65f;
    private readonly float DEFAULT_RIGHT_Y_POS_OFFSET = 0;
    #endregion

    private float[] ringRadius = new float[] { 3f, 1.5f, 0.5f };

    #region custom code
    /// <summary>
    /// A plain private field set to false, so the NTP and frame-time logging below runs only if
    /// this is changed in code.
    /// </summary>
    private bool LOG_NTP_TIME_TO_FILE = false;
    private GameObject mCanvas;

    private NtpClient ntpClient;
    private FileWriter fileWriter;

    private int totalRingNum;
    private int[] totalSectorNumArr;

    private float[] values;
    private Color[] wedgeColor;
    public Image wedgePrefab;


    private Wedge[][] wedge;

    private float[] frequencies;

    private PatternArray patternArrayGenerator;

    private PhotosensorPatch photosensorPatch;

    /// <summary>
    /// Frames elapsed in the current state; ChangeState sets it back to 0.
    /// </summary>
    private int frameCounter = 0;
    /// <summary>
    /// Counts entries into STIMULI, so it is 1 during the first epoch.
    /// </summary>
    private int stimuliEpochIdx = 0;

    private string command;
    private string[] args;

    private int valIdx = 0;
    private int rIdx = 0;
    #endregion

    // --- Use this for initialization ---
    void Start()
    {
        if(LOG_NTP_TIME_TO_FILE)
        {
            // Both components must sit on this same GameObject; the offset is read once and
            // written as the file's first line, and Update then appends one frame time per line.
            ntpClient = gameObject.GetComponent<NtpClient>();
            fileWriter = gameObject.GetComponent<FileWriter>();

            double offset = ntpClient.GetNetworkTimeOffset();
            print("Offset: " + offset);
            fileWriter.Init(@"/Users/researcher/Desktop/_Unity/unity-vs-mfssvep/data/timestamp.txt");
            fileWriter.Write(offset + "");
        }

        Application.targetFrameRate = FPS;

        patternArrayGenerator = new PatternArray();

        mCanvas = GameObject.Find("Canvas");

        GameObject mPhotosensorPatch = GameObject.Find("photosensor_patch");
        photosensorPatch = mPhotosensorPatch.GetComponent<PhotosensorPatch>();
        // The patch pattern spans the same epoch duration as the wedges but at
        // PHOTOSENSOR_FREQ_HZ.
        photosensorPatch.setPatternArray(
            patternArrayGenerator.getPatternArray(PHOTOSENSOR_FREQ_HZ, Main.mfssvepParam.EpochDurationSec, FPS));
        photosensorPatch.hide();

        STIMULI_DURATION_SEC = Main.mfssvepParam.EpochDurationSec;
        // Cast to int, so a fractional maximum such as 2.7 becomes 2 seconds.
        REST_DURATION_SEC = (int)Main.mfssvepParam.RestingDurationMaxSec;
        STIMULI_TOTAL_EPOCH = Main.mfssvepParam.RepeatCount;

        totalRingNum = Main.mfssvepParam.totalRingNum;
        totalSectorNumArr = Main.mfssvepParam.totalSectorNumInEachRing;
        frequencies = Main.mfssvepParam.freqPerRingPerSector;

        // MakePie must run first, because InitMfssvep writes into the wedge arrays it allocates.
        MakePie();
        InitMfssvep(frequencies, STIMULI_DURATION_SEC, FPS);

        // Update never leaves calibration, so the pie stays on each wedge's first pattern value
        // until a stop command.
        if(Main.mfssvepParam.IsCalibrateInterpupilDistance)
        {
            mState = State.CALIBRATE_INTERPUPIL_DISTANCE;
        }

        if (string.Compare("left", Main.mfssvepParam.StimuliDirection) == 0)
        {
            TranslateLeftEye(Main.mfssvepParam.LeftEyeXPosOffset, Main.mfssvepParam.LeftEyeYPosOffset);
        }
        else if(string.Compare("right", Main.mfssvepParam.StimuliDirection) == 0)
        {
            TranslateRightEye(Main.mfssvepParam.RightEyeXPosOffset, Main.mfssvepParam.RightEyeYPosOffset);
        }

        Main.bluetoothSppServer.Call("SendStartStimuliResponse", true);
    }


    #region custom code
    private void MakePie()
    {
        float zRot = 0;

        wedgeColor = new Color[16];
        wedgeColor[0] = Color.white;
        wedgeColor[1] = Color.red;
        wedgeColor[2] = Color.green;
        wedgeColor[3] = Color.blue;
        wedgeColor[4] = Color.cyan;
        wedgeColor[5] = Color.gray;
        wedgeColor[6] = Color.magenta;
        wedgeColor[7] = Color.yellow;
        wedgeColor[8] = Color.yellow;
        wedgeColor[9] = Color.magenta;
        wedgeColor[10] = Color.gray;
        wedgeColor[11] = Color.cyan;
        wedgeColor[12] = Color.blue;
        wedgeColor[13] = Color.green;
        wedgeColor[14] = Color.red;
        wedgeColor[15] = Color.white;

        // Jagged array: ring i gets totalSectorNumInEachRing[i] wedges, so that array needs at
        // least totalRingNum entries.
        wedge = new Wedge[totalRingNum][];
        for (int i = 0; i < totalRingNum; i++)
        {
            wedge[i] = new Wedge[totalSectorNumArr[i]];
        }

        // Rings are built from the highest index down; in a UI canvas later siblings draw on top,
        // so ring 0 ends up over the others.
        for (int ring = (totalRingNum - 1); ring >= 0; ring--)
        {
            // The scale reduces to tan(ringAngle/2) / tan(22.5°): a ringAngle of 45 gives real_W
            // 12.8 and scale 1, while 20 gives about 0.176 / 0.414 ≈ 0.43.
            double real_W = 2 * ((12.8f/2) / Math.Tan(MathUtils.ConvertToRadians(45f/2)) * 
                Math.Tan(MathUtils.ConvertToRadians(Main.mfssvepParam.ringAngle[ring] / 2)));
            float wedgeScale = ((float)real_W/ 12.8f);

            UnityEngine.Debug.Log("Wedge Scale for ring[" + ring + "]: " + wedgeScale);

            for (int sector = 0; sector < totalSectorNumArr[ring]; sector++)
            {
                // Sectors are equal within a ring, e.g. 4 sectors give 90° each and a fillAmount
                // of 0.25.
                float sectorAngle = FULL_CIRCLE_DEGREE / totalSectorNumArr[ring];

                print("Instantiating wedge..., values = " + sectorAngle);

                Image wedgeTemp = UnityEngine.Object.Instantiate(wedgePrefab);

                wedgeTemp.transform.SetParent(transform, false);
                wedgeTemp.color = Color.black;
                wedgeTemp.fillAmount = sectorAngle / FULL_CIRCLE_DEGREE;

                wedgeTemp.rectTransform.localScale = new Vector3(wedgeScale, wedgeScale, 1);
                wedgeTemp.transform.rotation = Quaternion.Euler(new Vector3(0, 0, zRot));
                // Each wedge is rotated back by its own span, so 4 sectors sit at 0, -90, -180 and
                // -270; a ring subtracts 360 in total, so zRot need not be reset before the next
                // ring.
                zRot -= wedgeTemp.fillAmount * FULL_CIRCLE_DEGREE;

                // The Wedge component is added to this PieGraph's own GameObject, not to the
                // image, and controls its image only through the Image property set next.
                wedge[ring][sector] = gameObject.AddComponent<Wedge>();
                wedge[ring][sector].Image = wedgeTemp;

                valIdx++;
            }
            rIdx++;
        }
    }

    /// <summary>
    /// frequencies is read flat, ring by ring and sector by sector: with rings of 4 and 8 sectors,
    /// ring 1 sector 0 takes frequencies[4], and the array needs at least 12 entries.
    /// </summary>
    private void InitMfssvep(float[] frequencies, int stimuliDuration, int fps)
    {
        int i = 0;

        for (int r = 0; r < totalRingNum; r++)
        {
            for (int s = 0; s < totalSectorNumArr[r]; s++)
            {
                print("Ring[" + r + "], " + "Sector[" + s + "]: " + frequencies[i]);

                wedge[r][s].Frequency = frequencies[i];
                wedge[r][s].PatternArray = patternArrayGenerator.getPatternArrayYuTe(frequencies[i], stimuliDuration, fps, false);

                i++;
            }
        }
    }

    private void ChangeState(State targetState)
    {
        State currState = mState;

        // Leaving STIMULI rewinds and blackens every wedge and resets and hides the photosensor
        // patch, so each epoch starts its patterns from the beginning and rest shows a blank pie.
        switch (currState)
        {
            case State.CALIBRATE_INTERPUPIL_DISTANCE:
                break;
            case State.STIMULI:
                for (int i = 0; i < totalRingNum; i++)
                {
                    for (int j = 0; j < totalSectorNumArr[i]; j++)
                    {
                        wedge[i][j].reset();
                        wedge[i][j].hide();
                    }
                }
                photosensorPatch.resetFrameCounter();
                photosensorPatch.hide();
                break;
            default:
                break;
        }

        frameCounter = 0;
        mState = targetState;

        // Incrementing on entry means the epoch check in Update sees 1 during the first epoch.
        switch (mState)
        {
            case State.STIMULI:
                stimuliEpochIdx++;
                break;
            default:
                break;
        }

        Debug.Log("Switched from STATE: " + currState + " to STATE: " + targetState);
    }

    private void TranslateLeftEye(float xPos, float yPos)
    {
        print(mCanvas.transform.position);

        // Sets an absolute position, ignoring where the canvas started: xPos 1 gives x -5.65,
        // while y becomes yPos and z becomes 0.
        Vector3 to = new Vector3(xPos + DEFAULT_LEFT_X_POS_OFFSET, yPos, 0);
        mCanvas.transform.position = to;

        print(mCanvas.transform.position);
    }

    private void TranslateRightEye(float xPos, float yPos)
    {
        print(mCanvas.transform.position);

        // Same as the left eye with +6.65, so xPos 1 gives x 7.65.
        Vector3 to = new Vector3(xPos + DEFAULT_RIGHT_X_POS_OFFSET, yPos, 0);
        mCanvas.transform.position = to;

        print(mCanvas.transform.position);
    }

    // --- Update is called once per frame ---
    void Update()
    {
        // Polled every frame; an empty string means no pending command.
        command = Main.bluetoothSppServer.Call<string>("GetVisualStimuliCommand");

        if (command.Length > 0)
        {
            if (string.Compare("visual_stimuli_left_eye_pos", command) == 0)
            {
                args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
                // Clears the command first, so that it is not handled again on the next frame even
                // when float.Parse throws on text that is not a number or on fewer than two arguments.
                Main.bluetoothSppServer.Call("ClearData");

                float xPos = float.Parse(args[0], CultureInfo.InvariantCulture);
                float yPos = float.Parse(args[1], CultureInfo.InvariantCulture);

                print("left eye xPos: " + xPos);
                print("left eye yPos: " + yPos);

                TranslateLeftEye(xPos, yPos);
            }
            else if (string.Compare("visual_stimuli_right_eye_pos", command) == 0)
            {
                args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
                Main.bluetoothSppServer.Call("ClearData");

                float xPos = float.Parse(args[0], CultureInfo.InvariantCulture);
                float yPos = float.Parse(args[1], CultureInfo.InvariantCulture);

                print("right eye xPos: " + xPos);
                print("right eye yPos: " + yPos);

                TranslateRightEye(xPos, yPos);
            }
            else if (string.Compare("stop_stimuli", command) == 0)
            {
                print("Stopping mfssvep scene!");
                print("Loading Blank placeholder scene...");

                Main.bluetoothSppServer.Call("SendStopStimuliResponse", true);
                Main.bluetoothSppServer.Call("ClearData");

                // The scene change takes effect after this frame, so the state machine below still
                // runs once.
                UnityEngine.SceneManagement.SceneManager.LoadScene("Blank");
            }
        }
        
        if(LOG_NTP_TIME_TO_FILE)
        {
            // Appends the previous frame's duration in seconds, one line per Update.
            fileWriter.Write(Time.deltaTime + "");
        }

        switch (mState)
        {
            case State.CALIBRATE_INTERPUPIL_DISTANCE:
                for (int ring = 0; ring < totalRingNum; ring++)
                {
                    for (int sector = 0; sector < totalSectorNumArr[ring]; sector++)
                    {
                        // Reads without advancing, so the index stays at 0 and the same first
                        // pattern value is shown every frame.
                        if (wedge[ring][sector].getCurrPatternArray() <= 0)
                        {
                            wedge[ring][sector].hide();
                        }
                        else
                        {
                            wedge[ring][sector].show();
                        }
                    }
                }

                break;
            case State.IDLE:
                break;
            case State.REST:
                // Post-increment compares the old count: with 1 s at 60 FPS the switch happens on
                // the 61st rest Update, when the old value reaches 60.
                if (frameCounter++ >= (REST_DURATION_SEC * FPS))
                {
                    ChangeState(State.STIMULI);
                }
                break;

            case State.STIMULI:
                // With 5 epochs, entries 1 to 5 render; the sixth entry, after a last rest, fails
                // this check and ends the run.
                if (stimuliEpochIdx <= STIMULI_TOTAL_EPOCH)
                {
                    // Frames with old counts 0 to duration*FPS−1 render, e.g. 300 frames for 5 s
                    // at 60 FPS; the next Update switches to REST without drawing.
                    if (frameCounter++ >= (STIMULI_DURATION_SEC * FPS))
                    {
                        ChangeState(State.REST);
                    }
                    else
                    {
                        for (int ring = 0; ring < totalRingNum; ring++)
                        {
                            for (int sector = 0; sector < totalSectorNumArr[ring]; sector++)
                            {
                                // A value of 0 or below turns the wedge black, anything above
                                // turns it white; the index advances each frame and is rewound
                                // only when STIMULI ends.
                                if (wedge[ring][sector].getNextPatternArray() <= 0)
                                {
                                    wedge[ring][sector].hide();
                                }
                                else
                                {
                                    wedge[ring][sector].show();
                                }
                            }
                        }

                        // The patch shows only for a value of exactly 1.
                        if (photosensorPatch.getNextPatternArray() == 1)
                        {
                            photosensorPatch.show();
                        }
                        else
                        {
                            photosensorPatch.hide();
                        }
                    }
                }
                else
                {
                    // Leaving STIMULI here also blanks all wedges and the patch before the stop
                    // report and the switch to the Blank scene.
                    ChangeState(State.IDLE);

                    Main.bluetoothSppServer.Call("SendStopStimuliResponse", true);

                    UnityEngine.SceneManagement.SceneManager.LoadScene("Blank");
                }
                break;
        }
    }

    void OnDestroy()
    {
        // fileWriter is only obtained when logging is enabled, hence the null check.
        if (fileWriter != null)
        {
            fileWriter.Close();
        }
    }

    /// <summary>
    /// Turns the image by velocity degrees about z from its current rotation, e.g. 30 turns a wedge
    /// at -90° to -60°.
    /// </summary>
    void Rotate(Wedge wedge, float velocity)
    {
        Vector3 imgRotation = wedge.Image.transform.rotation.eulerAngles;
        imgRotation.z += velocity;
        wedge.Image.transform.rotation = Quaternion.Euler(imgRotation);
    }
    #endregion
}
