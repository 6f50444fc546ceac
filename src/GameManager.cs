/*
 * Runs the phone-dial stimulus scene, in which nine digit objects turn on and off frame by frame
 * from pattern arrays built for each digit's frequency. Start builds those arrays and saves them
 * to a sequences file. It also converts second-based durations to frame counts and places the
 * canvas for one eye from Main.phoneDialParam. Update first handles commands polled from the
 * Bluetooth server, then advances a frame-counted state machine: it rests for restingDuration
 * seconds and then plays totalEpoch stimulus epochs, writing a marker through EventWriter at each
 * stimulus start. frameCounter is the shared clock: Update raises it once per frame, and the state
 * code and ChangeState reset it.
 */
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Only REST and STIMULI ever change here: ChangeState is called just when REST ends, so
    /// INTERPUPIL_CALIBRATION holds until the scene is unloaded, and IDLE is never entered.
    /// </summary>
    public enum State
    {
        INTERPUPIL_CALIBRATION, IDLE, REST, STIMULI
    }

    #region xPosOffset, yPosOffset
    private readonly float DEFAULT_LEFT_X_POS_OFFSET = -6.65f;
    private readonly float DEFAULT_LEFT_Y_POS_OFFSET = 0;

    private readonly float DEFAULT_RIGHT_X_POS_OFFSET = 6.65f;
    private readonly float DEFAULT_RIGHT_Y_POS_OFFSET = 0;
    #endregion

    private GameObject mCanvas;

    private string command;
    private string[] args;

    public int FPS = 60;
    public int epochDuration = 1800;
    public int totalEpoch = 100;
    /// <summary>
    /// Starts at 1 because REST and STIMULI compare with &gt; and &lt;=, so frames are counted 1..N
    /// within each phase.
    /// </summary>
    private int frameCounter = 1;
    private State mState = State.REST;

    public Number[] numberPrefabs;
    private Number[] numbers;
    /// <summary>
    /// Must hold at least nine entries, since Start reads Frequency[0] to Frequency[8], one per
    /// digit.
    /// </summary>
    public float[] Frequency;

    public int restingDuration;
    private int REST_STATE_TOTAL_FRAMES;
    private int STIMULI_STATE_TOTAL_FRAMES;
    private int epochCounter = 0;

    [Range(-50f, 50f)]
    public float X_OFFSET;

    [Range(-50f, 50f)]
    public float Y_OFFSET;

    private EventWriter evWriter;

    private Vector3 canvasOriPosition;

    void Start()
    {
        Logger.Print("Application data path: " + Application.dataPath);
        Logger.Print("Application persistant data path: " + Application.persistentDataPath);

        Application.targetFrameRate = FPS;

        // Slot i holds digit i+1; each object is looked up by name, so a renamed or missing object
        // makes the GetComponent call throw.
        numbers = new Number[9];
        numbers[0] = GameObject.Find("digit_1_2deg").GetComponent<Number>();
        numbers[1] = GameObject.Find("digit_2_2deg").GetComponent<Number>();
        numbers[2] = GameObject.Find("digit_3_2deg").GetComponent<Number>();
        numbers[3] = GameObject.Find("digit_4_2deg").GetComponent<Number>();
        numbers[4] = GameObject.Find("digit_5_2deg").GetComponent<Number>();
        numbers[5] = GameObject.Find("digit_6_2deg").GetComponent<Number>();
        numbers[6] = GameObject.Find("digit_7_2deg").GetComponent<Number>();
        numbers[7] = GameObject.Find("digit_8_2deg").GetComponent<Number>();
        numbers[8] = GameObject.Find("digit_9_2deg").GetComponent<Number>();

        // Each digit's frequency and pattern are saved to sequences.csv under the persistent data
        // path, and the file is closed once all nine are written.
        PatternArrayFileWriter writer = new PatternArrayFileWriter(Application.persistentDataPath + "/sequences.csv");
        for (int i = 0; i < 9; i++)
        {
            // Init caches the Renderer that show and hide use, so it has to run before
            // RenderTargetStimuli touches the digit.
            numbers[i].Init();
            numbers[i].PatternArray = PatternArrayGenerator.GetPatternArraySineWave(Frequency[i], epochDuration, FPS, false);

            writer.WriteSequence(Frequency[i], numbers[i].PatternArray);
        }
        writer.CloseFile();

        // Durations are converted from seconds to frames, e.g. restingDuration 2 at 60 FPS gives
        // 120 rest frames, so timing follows the frames actually rendered.
        REST_STATE_TOTAL_FRAMES = restingDuration * FPS;
        STIMULI_STATE_TOTAL_FRAMES = epochDuration * FPS;

        evWriter = new EventWriter();
        evWriter.InitLsl("vep-phonedial-marker"); 

        mCanvas = GameObject.Find("Canvas");
        // Captured once, before any translation, so every later eye offset is applied to the
        // starting position rather than added to the previous one.
        canvasOriPosition = mCanvas.transform.position;

        // Exact, case-sensitive match; any other direction leaves the canvas where it is.
        if (string.Compare("left", Main.phoneDialParam.StimuliDirection) == 0)
        {
            TranslateLeftEye(Main.phoneDialParam.LeftEyeXPosOffset, Main.phoneDialParam.LeftEyeYPosOffset);
        }
        else if(string.Compare("right", Main.phoneDialParam.StimuliDirection) == 0)
        {
            TranslateRightEye(Main.phoneDialParam.RightEyeXPosOffset, Main.phoneDialParam.RightEyeYPosOffset);
        }

        // In calibration mode Update never leaves this state, so no stimulus or marker is produced
        // until stop_stimuli loads another scene.
        if(Main.phoneDialParam.IsCalibrateInterpupilDistance)
        {
            mState = State.INTERPUPIL_CALIBRATION;
        }

        Main.bluetoothSppServer.Call("SendStartStimuliResponse", true);
    }

    void Update()
    {
        // Polled every frame; an empty string means no pending command.
        command = Main.bluetoothSppServer.Call<string>("GetVisualStimuliCommand");

        if (command.Length > 0)
        {
            if (string.Compare("visual_stimuli_left_eye_pos", command) == 0)
            {
                args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
                // Clearing after the arguments are read keeps the same command from being handled
                // again next frame.
                Main.bluetoothSppServer.Call("ClearData");

                // Invariant culture makes "1.5" parse the same on any device locale; text that is
                // not a number throws.
                float xPos = float.Parse(args[0], CultureInfo.InvariantCulture);
                float yPos = float.Parse(args[1], CultureInfo.InvariantCulture);

                print("left eye xPos: " + xPos);
                print("left eye yPos: " + yPos);

                TranslateLeftEye(xPos, yPos);
            }
            else if(string.Compare("visual_stimuli_right_eye_pos", command) == 0)
            {
                args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
                Main.bluetoothSppServer.Call("ClearData");

                float xPos = float.Parse(args[0], CultureInfo.InvariantCulture);
                float yPos = float.Parse(args[1], CultureInfo.InvariantCulture);

                print("right eye xPos: " + xPos);
                print("right eye yPos: " + yPos);

                TranslateRightEye(xPos, yPos);
            }
            else if(string.Compare("stop_stimuli", command) == 0)
            {
                print("Stopping phone dial scene!");
                print("Loading Blank placeholder scene...");

                Main.bluetoothSppServer.Call("SendStopStimuliResponse", true);
                Main.bluetoothSppServer.Call("ClearData");

                // The scene change takes effect after this frame, so the state machine below still
                // runs once more.
                SceneManager.LoadScene("Blank");
            }
        }

        // Re-evaluating after a transition lets a single Update both end a phase and render the
        // first frame of the next, so no frame is left blank between phases.
        bool evaluateState = true;
        while (evaluateState)
        {
            evaluateState = false;

            switch (mState)
            {
                case State.INTERPUPIL_CALIBRATION:
                    break;
                case State.IDLE:
                    break;
                case State.REST:
                    // With 120 rest frames this is true on the 121st Update, which switches to
                    // STIMULI and, through the loop, renders stimulus frame 1 at once.
                    if (frameCounter > REST_STATE_TOTAL_FRAMES)
                    {
                        ChangeState(State.STIMULI);
                        // ChangeState sets the counter to 0; overriding it with 1 keeps stimulus
                        // frames numbered from 1 like the initial rest.
                        frameCounter = 1;
                        evaluateState = true;
                    }
                    break;

                case State.STIMULI:
                    // After the last epoch the counter equals totalEpoch, so nothing more is
                    // rendered and each digit keeps the visibility its final frame set.
                    if (epochCounter < totalEpoch)
                    {
                        if (frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                        {
                            RenderTargetStimuli();
                        }
                        else
                        {
                            Logger.Print("Epoch end!");

                            // Rewinding every digit makes each epoch replay its pattern from index
                            // 0.
                            ResetTargetStimuliPatternSequence();
                            epochCounter++;

                            // An onset marker is also written here, so each later epoch start is
                            // marked even without a state change; none follows the last epoch.
                            if (epochCounter < totalEpoch)
                            {
                                evWriter.Write(Event.VS_PHONEDIAL_ONSET);
                            }

                            frameCounter = 1;
                            evaluateState = true;
                        }
                    }
                    break;
            }
        }

        // Raised once per Update in every state, after any reset above.
        frameCounter++;
    }

    /// <summary>
    /// Writes the marker for the target state before switching, for REST or STIMULI only; other
    /// targets write none.
    /// </summary>
    private void ChangeState(State targetState)
    {
        State currState = mState;

        switch (targetState)
        {
            case State.REST:
                evWriter.Write(Event.VS_PHONEDIAL_REST);
                break;
            case State.STIMULI:
                evWriter.Write(Event.VS_PHONEDIAL_ONSET);
                break;
        }

        frameCounter = 0;
        mState = targetState;

        Debug.Log("Changing state: " + currState + " to: " + mState);
    }

    /// <summary>
    /// Hides each digit and rewinds its pattern to the start.
    /// </summary>
    private void HideTargetStimuli()
    {
        foreach (Number number in numbers)
        {
            number.hide();
            number.reset();
        }
    }

    private void ResetTargetStimuliPatternSequence()
    {
        foreach (Number number in numbers)
        {
            number.reset();
        }
    }

    private void RenderTargetStimuli()
    {
        foreach (Number number in numbers)
        {
            // A digit whose pattern runs out before the epoch ends wraps back to index 0 and keeps
            // blinking; a value of 0 or below hides it, anything above shows it.
            if (number.hasRemainingPattern())
            {
                if (number.getNextPatternArray() <= 0)
                {
                    number.hide();
                }
                else
                {
                    number.show();
                }
            }
            else
            {
                Logger.Print("reset pattern");

                number.reset();
                if (number.getNextPatternArray() <= 0)
                {
                    number.hide();
                }
                else
                {
                    number.show();
                }
            }
        }
    }

    private void TranslateLeftEye(float xPos, float yPos)
    {
        print(mCanvas.transform.position);

        // Original canvas position plus requested offset plus the fixed per-eye shift, e.g.
        // original x 0 and xPos 1.5 give x -5.15; z is always set to 0.
        Vector3 to = new Vector3(canvasOriPosition.x + xPos + DEFAULT_LEFT_X_POS_OFFSET, canvasOriPosition.y + yPos, 0);
        mCanvas.transform.position = to;

        print(mCanvas.transform.position);
    }

    private void TranslateRightEye(float xPos, float yPos)
    {
        print(mCanvas.transform.position);

        // Same as the left eye but shifted by +6.65, so original x 0 and xPos 1.5 give 8.15.
        Vector3 to = new Vector3(canvasOriPosition.x + xPos + DEFAULT_RIGHT_X_POS_OFFSET, canvasOriPosition.y + yPos, 0);
        mCanvas.transform.position = to;

        print(mCanvas.transform.position);
    }
}
