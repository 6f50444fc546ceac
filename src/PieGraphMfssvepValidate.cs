/*
 * Runs a timed visual-stimulus session in Unity: a pie of flickering wedge images arranged in
 * rings, a red center crosshair and dot, and four peripheral targets, stepped frame by frame
 * through a list of trials that each pair a protocol with a target pattern. Start builds and
 * optionally shuffles the trial list, syncs an NTP offset, opens an event CSV, instantiates the
 * crosshair, dot and targets, and converts second-based settings into frame counts. Each Update
 * first polls a Bluetooth command source, then drives nested state machines: a super state for
 * countdown, trials and end, a per-trial IDLE/STIMULI state, and protocol-specific sub-states.
 * ChangeState fetches and prepares the next trial whenever STIMULI ends, and the one frame counter
 * shared by all phases is reset on each transition. State changes write event codes through a
 * single EventWriter, which is closed at session end or in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Wedge images, the crosshair, the dot and the peripheral targets are all parented to this
/// component's transform, and every Wedge component is added to this same GameObject.
/// </summary>
public class PieGraphMfssvepValidate : MonoBehaviour
{
    #region constant variables

    /// <summary>
    /// Base canvas X for the left eye; TranslateLeftEye adds the requested x offset to it, so an
    /// offset of 0.5 places the canvas at x = -6.15.
    /// </summary>
    private const float DEFAULT_LEFT_X_POS_OFFSET = -6.65f;

    private const float DEFAULT_LEFT_Y_POS_OFFSET = 0f;

    /// <summary>
    /// Base canvas X for the right eye; TranslateRightEye adds the requested x offset, so an offset
    /// of 0.5 gives x = 7.15.
    /// </summary>
    private const float DEFAULT_RIGHT_X_POS_OFFSET = 6.65f;

    private const float DEFAULT_RIGHT_Y_POS_OFFSET = 0f;

    /// <summary>
    /// MakePie divides this by a ring's sector count to get each wedge's angle and fill fraction.
    /// </summary>
    private const float FULL_CIRCLE_DEGREE = 360f;

    #endregion

    #region child class definition

    #region enum definition

    /// <summary>
    /// The P variants run the same flow as their base protocol but add the peripheral-target
    /// sub-state inside STIMULI. ChangeState writes the same onset and pattern codes for a P
    /// variant as for its base, so the peripheral onset and offset codes written in ChangeSubState
    /// are the ones a base protocol never produces.
    /// </summary>
    public enum Protocol { PROTOCOL_1, PROTOCOL_2, PROTOCOL_3, PROTOCOL_1P, PROTOCOL_2P, PROTOCOL_3P };

    /// <summary>
    /// Selects which four of the 32 frequency slots are set and where the four peripheral targets
    /// sit; PrepareAndSetTrial and ChangeTargetPattern map each value to a layout.
    /// </summary>
    public enum TargetPattern { PATTERN_1, PATTERN_2 };

    #endregion

    #region local enum definition

    /// <summary>
    /// Per-trial phase. Only IDLE and STIMULI are entered by the transitions in this class, and
    /// each trial is one IDLE period followed by one STIMULI period.
    /// </summary>
    enum State { BEGIN, END, IDLE, REST, STIMULI, CENTER_START, };

    /// <summary>
    /// Three-step timeline of the protocol 2 and 2P idle period: dot shown, then a crosshair flash,
    /// then the dot again; entering START and END writes the two flash event codes.
    /// </summary>
    enum IdleSubState { IDLE, START, END };

    /// <summary>
    /// Session phase: BEGIN runs the countdown, TRIAL cycles trials, END closes the session once,
    /// and POST_END does nothing but also tells OnDestroy the event file is already closed.
    /// </summary>
    enum SuperState { BEGIN, TRIAL, END, POST_END };

    /// <summary>
    /// Peripheral-target timeline inside a P-protocol STIMULI period: waiting, targets shown,
    /// targets hidden; entering START and END writes the onset and offset codes.
    /// </summary>
    enum SubState { STIMULI_PERIPHERAL_IDLE, STIMULI_PERIPHERAL_START, STIMULI_PERIPHERAL_END };

    #endregion

    #endregion

    #region field/property definition

    #region public field/property definition

    /// <summary>
    /// Used both as Application.targetFrameRate and as the factor that turns every second-based
    /// setting into a frame count, so all timings assume the app really renders at this rate.
    /// </summary>
    public int FPS = 90;

    /// <summary>
    /// Converted in PrepareAndSetTrial into STIMULI_STATE_TOTAL_FRAMES; 5 s at 90 FPS gives 450
    /// frames of wedge flicker per trial.
    /// </summary>
    public float STIMULI_DURATION_SEC = 5f;

    public float REST_DURATION_SEC = 1f;

    /// <summary>
    /// Compared against the frame counter as IDLE_DURATION_SEC * FPS; 1 s at 90 FPS keeps IDLE for
    /// frames 1 to 90 and leaves it at frame 91.
    /// </summary>
    public float IDLE_DURATION_SEC = 1f;

    /// <summary>
    /// Upper bound on STIMULI periods; ChangeState increments stimuliEpochIdx on every STIMULI
    /// entry and the STIMULI branches in Update compare it against this value.
    /// </summary>
    public int STIMULI_TOTAL_EPOCH = 18;

    /// <summary>
    /// Chooses how wedge patterns are built: "ShortestLength" loads precomputed frame sequences,
    /// "SineWave" generates them. The match is exact, and any other value leaves the wedge patterns
    /// and STIMULI_STATE_TOTAL_FRAMES as they were.
    /// </summary>
    public string STIMULI_CHIP_SEQUENCE_ALGORITHM = "SineWave";

    /// <summary>
    /// When true, Start shuffles the trial list in place before the first trial is handed out.
    /// </summary>
    public bool RANDOMIZE_TRIAL = true;

    /// <summary>
    /// Seconds into the protocol 2 idle period at which the crosshair flash begins; 0.5 s at 90 FPS
    /// makes the flash start after frame 45.
    /// </summary>
    public float PROTOCOL_2_CENTER_SHOW_SEC = 0.5f;

    /// <summary>
    /// Length of that flash; 0.2 s at 90 FPS is 18 frames, so the flash ends after frame 63.
    /// </summary>
    public float PROTOCOL_2_CENTER_SHOW_DURATION_SEC = 0.2f;

    /// <summary>
    /// Sine frequency of the center crosshair pattern flickered in protocols 3 and 3P; Start builds
    /// one second of it at FPS and it is looped from there.
    /// </summary>
    public float CENTER_CROSSHAIR_FREQUENCY = 10f;

    /// <summary>
    /// Size of PeripheralTargetInstance. Start fills indices 0 to 3 explicitly and both pattern
    /// layouts position exactly those four, so this has to stay 4.
    /// </summary>
    private int PERIPHERAL_TARGET_NUM = 4;

    /// <summary>
    /// Offset into STIMULI at which the peripheral window opens: 3 s at 90 FPS means targets show
    /// from frame 271.
    /// </summary>
    public float PERIPHERAL_TEST_START_SEC = 3f;

    /// <summary>
    /// 0.2 s at 90 FPS is 18 frames, so peripheral targets are visible for frames 271 to 288 and
    /// hidden at frame 289.
    /// </summary>
    public float PERIPHERAL_TEST_DURATION_SEC = 0.2f;

    /// <summary>
    /// Passed with FPS to FrameUpdateTimeLogger, which exists only when LOG_FRAME_UPDATE is true.
    /// </summary>
    public int FRAME_UPDATE_LOG_SEC = 10;

    /// <summary>
    /// Countdown length before the first trial; Start copies it into currCountdownSec and BEGIN
    /// measures it in frames as TOTAL_COUNTDOWN_SEC * FPS.
    /// </summary>
    public int TOTAL_COUNTDOWN_SEC = 3;

    #endregion

    #region private field/property definition

    /// <summary>
    /// Canvas moved by the eye-translation methods; found by the name "Canvas" in Start, the same
    /// lookup that sets pieCanvas.
    /// </summary>
    private GameObject mCanvas;

    /// <summary>
    /// Copied from the current trial in PrepareAndSetTrial; Update's TRIAL branch and every
    /// event-writing method switch on it.
    /// </summary>
    public Protocol mProtocol;

    public TargetPattern mTargetPattern;

    /// <summary>
    /// Starts as IDLE so the first ChangeState(IDLE) after the countdown has no STIMULI exit work
    /// to do.
    /// </summary>
    private State mState = State.IDLE;

    /// <summary>
    /// Left at its default, BEGIN, so the first Update frames run the countdown.
    /// </summary>
    private SuperState mSuperState;

    /// <summary>
    /// Default is STIMULI_PERIPHERAL_IDLE; Update returns it to that value after each peripheral
    /// END.
    /// </summary>
    private SubState mSubState;

    private IdleSubState mIdleSubState;

    /// <summary>
    /// Added to or removed from the pie canvas X and Y scale on every frame an arrow key is held;
    /// at 90 FPS one second of holding changes the scale by 0.9.
    /// </summary>
    private float SCALE_STEP = 0.01f;

    /// <summary>
    /// Evaluated once when the component is created; the appended number is milliseconds since the
    /// Unix epoch, so each run names a different frame-timing CSV.
    /// </summary>
    private String FRAME_UPDATE_LOG_FILEPATH = "c:\\Users\\Bravelix\\Desktop\\tmp\\timestamp" + (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds + ".csv";

    /// <summary>
    /// Latest Bluetooth command string, polled at the top of every Update; an empty string means
    /// nothing is pending.
    /// </summary>
    private string command;

    /// <summary>
    /// Parameters fetched for an eye-position command: index 0 is the x offset and index 1 the y
    /// offset.
    /// </summary>
    private string[] args;

    private GameObject pieCanvas;

    private NtpClient ntpClient;

    /// <summary>
    /// Private and false, so frameUpdateTimeLogger stays null and all frame-timing logging is
    /// skipped unless this initializer changes.
    /// </summary>
    private bool LOG_FRAME_UPDATE = false;

    /// <summary>
    /// Frame index within the current phase. It starts at 1, is incremented once per Update pass at
    /// the end of the loop, and is set back to 1 by the transitions in Update so each new phase
    /// counts its first frame as 1.
    /// </summary>
    private int frameCounter = 1;

    private FrameUpdateTimeLogger frameUpdateTimeLogger;

    /// <summary>
    /// Number of rings; ringAngle and totalSectorNumArr must each have at least this many entries
    /// because MakePie and every wedge loop index them by ring.
    /// </summary>
    public int totalRingNum;

    /// <summary>
    /// Per-ring angle fed into MakePie's diameter formula to size that ring's wedges.
    /// </summary>
    public float[] ringAngle;

    /// <summary>
    /// Sector count per ring. The total over all rings must not exceed 32, the length of
    /// frequencies, since the init methods consume one frequency per wedge.
    /// </summary>
    public int[] totalSectorNumArr;

    private float[] values;

    private Color[] wedgeColor;

    public Image wedgePrefab;

    /// <summary>
    /// Jagged array indexed [ring][sector], filled by MakePie and then walked in ring-then-sector
    /// order by the init, render and reset loops.
    /// </summary>
    private Wedge[][] wedge;

    /// <summary>
    /// One frequency per wedge, read in ring-then-sector order; PrepareAndSetTrial allocates 32
    /// slots and sets four, so every other wedge gets 0.
    /// </summary>
    public float[] frequencies;

    /// <summary>
    /// Count of STIMULI entries so far in the session; it is only ever incremented, never reset.
    /// </summary>
    private int stimuliEpochIdx;

    /// <summary>
    /// Update's loop returns at once while this is false, so nothing in the state machine runs
    /// before Start's setup.
    /// </summary>
    private bool isStartRoutineComplete = false;

    /// <summary>
    /// Sequence table parsed for the ShortestLength algorithm and looked up per frequency.
    /// </summary>
    private List<Dictionary<string, object>> garrinixSeqData;

    /// <summary>
    /// Length of a STIMULI period in frames, recomputed for each trial; frames 1 to this value
    /// render the wedges and the next frame ends the period.
    /// </summary>
    private int STIMULI_STATE_TOTAL_FRAMES;

	private int PROTOCOl_2_CENTER_CROSSHAIR_SHOW_TOTAL_FRAMES;

    /* Center Crosshair */
    public Crosshair RedCenterCrosshairPrefab;

    /// <summary>
    /// Shown without flicker in protocols 1, 1P, 2 and 2P, and flickered from its own looping
    /// pattern array in protocols 3 and 3P.
    /// </summary>
    private Crosshair RedCenterCrosshairInstance;

    public Crosshair RedCenterDotPrefab;

    /// <summary>
    /// Used only in the protocol 2 and 2P idle timeline, shown before and after the crosshair
    /// flash.
    /// </summary>
    private Crosshair RedCenterDotInstance;

    /* Peripheral Targets*/
    public PeripheralTarget[] PeripheralTargetPrefabs;

    /// <summary>
    /// Index 0 is made from the first prefab and indices 1 to 3 from the second.
    /// </summary>
    private PeripheralTarget[] PeripheralTargetInstance;

    /// <summary>
    /// Peripheral window bounds within STIMULI, computed once in Start; the window opens when
    /// frameCounter exceeds the start value and closes when it exceeds the end value.
    /// </summary>
    private int peripheralStartFrame;

    private int peripheralEndFrame;

    /// <summary>
    /// Frame bounds of the protocol 2 crosshair flash within IDLE, computed once in Start from the
    /// two PROTOCOL_2 settings.
    /// </summary>
    private int PROTOCOL_2_CENTER_CROSSHAIR_SHOW_START_FRAME;

    private int PROTOCOL_2_CENTER_CROSSHAIR_SHOW_END_FRAME;

    /// <summary>
    /// Ordered trials for the session; currTrialIdx points at the next one to hand out.
    /// </summary>
    List<Trial> TrialList;

    /// <summary>
    /// Trial running now; null once the list is used up, which ends the session.
    /// </summary>
    Trial CurrentTrial;

    int currTrialIdx;

    Text CountdownText;

    /// <summary>
    /// Number shown at the start of the countdown; BEGIN subtracts whole elapsed seconds from it
    /// each frame.
    /// </summary>
    public int currCountdownSec;

    private UITextWriter UITextWriter;

    /// <summary>
    /// Single event CSV writer for the session, opened in Start and closed either in the END branch
    /// or in OnDestroy.
    /// </summary>
    private EventWriter evWriter;

    #endregion



    #endregion

    #region custom method

    /// <summary>
    /// Hands out trials in list order by advancing currTrialIdx, logging each to the console and to
    /// the on-screen text. When the index has reached the list length it returns null without
    /// advancing, so repeated calls keep returning null; ChangeState treats that null as the end of
    /// the session.
    /// </summary>
    Trial _GetNextTrial()
    {
        if (currTrialIdx >= TrialList.Count)
        {
            Debug.Log("No more next trial!");
            return null;
        }

        Trial nextTrial = TrialList[currTrialIdx];

        currTrialIdx++;

        string logMessage = DateTime.Now.ToString() + ": Current trial=" + nextTrial.toString();

        Debug.Log(logMessage);

        this.UITextWriter.AppendText(logMessage);

        return nextTrial;
    }

    /// <summary>
    /// Loads a trial into the scene: copies its protocol and pattern, rebuilds the frequency slots
    /// and target positions for the pattern, builds the pie on first use, then gives every wedge a
    /// new pattern array. It runs for the first trial from ChangeSuperState and afterwards from
    /// ChangeState each time a STIMULI period ends, before the next IDLE begins.
    /// </summary>
    void PrepareAndSetTrial(Trial trial)
    {
        mProtocol = trial.Protocol;

        mTargetPattern = trial.TargetPattern;


        // A new zeroed array each time, so slots set by the previous pattern do not carry over;
        // the four assignments in each case are the only nonzero frequencies.
        frequencies = new float[32];

        switch (mTargetPattern)
        {
            case TargetPattern.PATTERN_1:
                {
                    // Slots 4, 8, 14 and 18 map to wedges through the ring-then-sector order the
                    // init methods use.
                    frequencies[4] = 10f;
                    frequencies[8] = 11f;
                    frequencies[14] = 9f;
                    frequencies[18] = 8f;

                    // Positions are set on every trial so they match the active pattern; the
                    // targets stay hidden until a P protocol's peripheral window.
                    PeripheralTargetInstance[0].SetPosition(new Vector3(32f, 74f, 0f));
                    PeripheralTargetInstance[1].SetPosition(new Vector3(-32f, -80f, 0f));
                    PeripheralTargetInstance[2].SetPosition(new Vector3(-124f, 60f, 0f));
                    PeripheralTargetInstance[3].SetPosition(new Vector3(129f, -60f, 0f));
                    break;
                }
            case TargetPattern.PATTERN_2:
                {
                    frequencies[1] = 11f;
                    frequencies[12] = 9f;
                    frequencies[16] = 10f;
                    frequencies[26] = 8f;

                    PeripheralTargetInstance[0].SetPosition(new Vector3(25f, -21f, 0f));
                    PeripheralTargetInstance[1].SetPosition(new Vector3(55f, 130f, 0f));
                    PeripheralTargetInstance[2].SetPosition(new Vector3(-55f, -130f, 0f));
                    PeripheralTargetInstance[3].SetPosition(new Vector3(-232f, 96f, 0f));
                    break;
                }
        }

        // MakePie instantiates wedge images and components, so it runs only on the first trial;
        // later trials reuse the same wedges and only replace their frequencies and patterns.
        if (!this.IsPieMade)
        {
            Logger.Print("Making pie because it is not made yet...");

            MakePie();
        }

        // Exact, case-sensitive match on the algorithm name; in this branch the sequence table is
        // parsed again on every trial.
        if (STIMULI_CHIP_SEQUENCE_ALGORITHM.Equals("ShortestLength"))
        {
            garrinixSeqData = GarrinixSequenceReader.ParseFrameSequence("unityvs_seq_90hz_shortest_len");

            this.InitMfssvepShortestLength(frequencies, garrinixSeqData);

            print("Getting shortest seq length from a list of frequencies...");

            // This length is only printed; the period length set below still comes from
            // STIMULI_DURATION_SEC.
            int minSeqLen = GarrinixSequenceReader.GetLongestSequenceLength(frequencies, garrinixSeqData);

            print("The shortest sequence lenght in the frequencies is: " + minSeqLen);

            // Truncated product: 5 s at 90 FPS gives 450 frames.
            STIMULI_STATE_TOTAL_FRAMES = (int)(STIMULI_DURATION_SEC * this.FPS);
        }

        if (STIMULI_CHIP_SEQUENCE_ALGORITHM.Equals("SineWave"))
        {
            // Patterns are built for the full stimuli duration at FPS; RenderTargetStimuli loops a
            // wedge's array if it runs out before the period ends.
            this.InitMfssvepSineWave(frequencies, STIMULI_DURATION_SEC, this.FPS);
            
            STIMULI_STATE_TOTAL_FRAMES = (int)(STIMULI_DURATION_SEC * this.FPS);
        }
    }

    /// <summary>
    /// Builds a trial list from a JSON node's "trial_sequences" array, mapping each of twelve exact
    /// names of the form PROTOCOL_x_PATTERN_y to a trial. Entries matching none of the names are
    /// skipped without a message, so the result can be shorter than the array, or empty.
    /// </summary>
    List<Trial> GenerateSessionTrialSequenceFromJson(SimpleJSON.JSONNode N)
    {
        List<Trial> TrialList = new List<Trial>();

        int trialSequenceSize = N["trial_sequences"].Count;

        Logger.Print("There are " + trialSequenceSize + " trial sequences!");

        // Each entry is cast to string and compared against the names in turn; the comparison is
        // case-sensitive, so a lowercase name matches nothing.
        for (int i = 0; i < trialSequenceSize; i++)
        {
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_1_PATTERN_1") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_1, TargetPattern.PATTERN_1));
            }else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_1_PATTERN_2") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_1, TargetPattern.PATTERN_2));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_2_PATTERN_1") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_2, TargetPattern.PATTERN_1));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_2_PATTERN_2") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_2, TargetPattern.PATTERN_2));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_3_PATTERN_1") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_3, TargetPattern.PATTERN_1));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_3_PATTERN_2") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_3, TargetPattern.PATTERN_2));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_1P_PATTERN_1") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_1P, TargetPattern.PATTERN_1));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_1P_PATTERN_2") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_1P, TargetPattern.PATTERN_2));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_2P_PATTERN_1") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_2P, TargetPattern.PATTERN_1));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_2P_PATTERN_2") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_2P, TargetPattern.PATTERN_2));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_3P_PATTERN_1") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_3P, TargetPattern.PATTERN_1));
            }
            else
            if (String.Compare((string)N["trial_sequences"][i], "PROTOCOL_3P_PATTERN_2") == 0)
            {
                TrialList.Add(new Trial(Protocol.PROTOCOL_3P, TargetPattern.PATTERN_2));
            }
        }

        Debug.Log("Trial Sequences...");
        foreach (var value in TrialList)
        {
            Debug.Log("Protocol=" + value.Protocol + ",TargetPattern=" + value.TargetPattern);
        }

        return TrialList;

    }

    /// <summary>
    /// Fixed session of 18 trials: the same nine protocol and pattern pairs listed twice. Every P
    /// protocol appears only with pattern 1, and this order is the run order unless RANDOMIZE_TRIAL
    /// shuffles it.
    /// </summary>
    List<Trial> GenerateSessionTrialSequence()
    {
        List<Trial> TrialList = new List<Trial>();

        TrialList.Add(new Trial(Protocol.PROTOCOL_1, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_1, TargetPattern.PATTERN_2));
        TrialList.Add(new Trial(Protocol.PROTOCOL_1P, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_2, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_2, TargetPattern.PATTERN_2));
        TrialList.Add(new Trial(Protocol.PROTOCOL_2P, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_3, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_3, TargetPattern.PATTERN_2));
        TrialList.Add(new Trial(Protocol.PROTOCOL_3P, TargetPattern.PATTERN_1));

        TrialList.Add(new Trial(Protocol.PROTOCOL_1, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_1, TargetPattern.PATTERN_2));
        TrialList.Add(new Trial(Protocol.PROTOCOL_1P, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_2, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_2, TargetPattern.PATTERN_2));
        TrialList.Add(new Trial(Protocol.PROTOCOL_2P, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_3, TargetPattern.PATTERN_1));
        TrialList.Add(new Trial(Protocol.PROTOCOL_3, TargetPattern.PATTERN_2));
        TrialList.Add(new Trial(Protocol.PROTOCOL_3P, TargetPattern.PATTERN_1));

        Logger.Print("Trial Sequences...");
        foreach (var value in TrialList)
        {
            Logger.Print("Protocol=" + value.Protocol + ",TargetPattern=" + value.TargetPattern);
        }

        return TrialList;
    }

    /// <summary>
    /// Shuffles the given list in place, so Start keeps using the same list object, then logs the
    /// new order.
    /// </summary>
    void RandomizeSessionTrialSequence(List<Trial> TrialList)
    {
        Randomizer.Shuffle(TrialList);

        Logger.Print("Shuffle Trial Sequences...");
        foreach (var value in TrialList)
        {
            Logger.Print("Protocol=" + value.Protocol + ",TargetPattern=" + value.TargetPattern);
        }
    }

    /// <summary>
    /// Fetches the NTP clock offset and stores it, truncated to an int, in DateTimeUtil.NtpOffset.
    /// A coroutine runs synchronously up to its first yield, so the offset call happens inside the
    /// StartCoroutine call in Start and holds Start until it returns.
    /// </summary>
    IEnumerator NtpTimeSync()
    {
        ntpClient = new NtpClient();

        double offset = ntpClient.GetNetworkTimeOffset();
        DateTimeUtil.NtpOffset = (int)offset;

        print("Offset: " + offset);

        yield return null;
    }

    /// <summary>
    /// Unity runs this once before the first Update. The targets must exist before any trial is
    /// prepared, since PrepareAndSetTrial positions them, and the frame-count fields must be set
    /// before isStartRoutineComplete lets Update's state machine run.
    /// </summary>
    void Start()
    {
        TrialList = GenerateSessionTrialSequence();

        if (RANDOMIZE_TRIAL)
        {
            RandomizeSessionTrialSequence(TrialList);
        }

        // The countdown starts from the configured seconds; Update derives each displayed number
        // from this value and the frame counter.
        currCountdownSec = TOTAL_COUNTDOWN_SEC;
        Logger.Print("TOTAL_COUNTDOWN_SEC=" + TOTAL_COUNTDOWN_SEC);
        Logger.Print("IDLE_DURATION_SEC=" + IDLE_DURATION_SEC);
        Logger.Print("STIMULI_DURATION_SEC=" + STIMULI_DURATION_SEC);
        Logger.Print("PROTOCOL_2_CENTER_SHOW_SEC=" + PROTOCOL_2_CENTER_SHOW_SEC);
        Logger.Print("PROTOCOL_2_CENTER_SHOW_DURATION_SEC=" + PROTOCOL_2_CENTER_SHOW_DURATION_SEC);
        Logger.Print("CENTER_CROSSHAIR_FREQUENCY=" + CENTER_CROSSHAIR_FREQUENCY);
        Logger.Print("PERIPHERAL_TEST_START_SEC=" + PERIPHERAL_TEST_START_SEC);
        Logger.Print("PERIPHERAL_TEST_DURATION_SEC=" + PERIPHERAL_TEST_DURATION_SEC);

        Debug.Log("Starting NTP time sync coroutine...");
        StartCoroutine("NtpTimeSync");

        evWriter = new EventWriter();
        // Each session writes a new file under Application.persistentDataPath named with the
        // current time string.
        evWriter.InitFile(Application.persistentDataPath + "/" + "event-" + DateTimeUtil.CurrentTimeString() + ".csv");

        // GameObject.Find returns null when no object has the name, so the scene must contain
        // objects named UITextWriter and Countdown carrying these components.
        this.UITextWriter = GameObject.Find("UITextWriter").GetComponent<UITextWriter>();
        this.UITextWriter.SetText("Init");

        CountdownText = GameObject.Find("Countdown").GetComponent<Text>();

        // Asks Unity to render at FPS, the same rate behind every frame count in this class.
        Application.targetFrameRate = this.FPS;

        if (this.LOG_FRAME_UPDATE)
        {
            frameUpdateTimeLogger = new FrameUpdateTimeLogger(FRAME_UPDATE_LOG_FILEPATH, this.FRAME_UPDATE_LOG_SEC, this.FPS);
        }

        /* Instantiate peripheral targets game objects */
        PeripheralTargetInstance = new PeripheralTarget[PERIPHERAL_TARGET_NUM];

        // Target 0 uses the first prefab and targets 1 to 3 share the second, so
        // PeripheralTargetPrefabs needs at least two entries.
        PeripheralTargetInstance[0] = Instantiate(PeripheralTargetPrefabs[0]);
        PeripheralTargetInstance[1] = Instantiate(PeripheralTargetPrefabs[1]);
        PeripheralTargetInstance[2] = Instantiate(PeripheralTargetPrefabs[1]);
        PeripheralTargetInstance[3] = Instantiate(PeripheralTargetPrefabs[1]);


        // Each target is initialized, parented here and hidden so none appears before a P
        // protocol's peripheral window.
        foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
        {
            PeripheralTarget.name = "peripheral_target";
            PeripheralTarget.Init();
            PeripheralTarget.transform.parent = this.transform;
            PeripheralTarget.hide();
        }

        // Scaled by the arrow keys in Update.
        pieCanvas = GameObject.Find("Canvas");

        /* Instantiate center crosshair game object */
        RedCenterCrosshairInstance = Instantiate(RedCenterCrosshairPrefab);
        // The crosshair and dot are parented here and then hidden; ChangeState and the idle
        // branches show them as each protocol requires.
        RedCenterCrosshairInstance.Init();
        RedCenterCrosshairInstance.transform.parent = this.transform;

        RedCenterDotInstance = Instantiate(RedCenterDotPrefab);
        RedCenterDotInstance.Init();
        RedCenterDotInstance.transform.parent = this.transform;
        RedCenterDotInstance.hide();

        // One second of a sine pattern at CENTER_CROSSHAIR_FREQUENCY, one entry per frame at FPS;
        // the protocol 3 code resets it when it is used up, so it repeats as long as needed.
        RedCenterCrosshairInstance.PatternArray = PatternArrayGenerator.GetPatternArraySineWave(this.CENTER_CROSSHAIR_FREQUENCY,
                                                                                                          1,
                                                                                                          this.FPS,
                                                                                                          false);
        RedCenterCrosshairInstance.hide();

        Debug.Log("Protocol=" + this.mProtocol + ", State=" + this.mState);

        // Each product is truncated before adding: 0.5 s and 0.2 s at 90 FPS give a start frame of
        // 45 and an end frame of 45 + 18 = 63.
        this.PROTOCOL_2_CENTER_CROSSHAIR_SHOW_START_FRAME = (int)(this.PROTOCOL_2_CENTER_SHOW_SEC * this.FPS);
        this.PROTOCOL_2_CENTER_CROSSHAIR_SHOW_END_FRAME = this.PROTOCOL_2_CENTER_CROSSHAIR_SHOW_START_FRAME + (int)(this.PROTOCOL_2_CENTER_SHOW_DURATION_SEC * this.FPS);

        // With the defaults the window opens after frame 270 and closes after frame 288.
        peripheralStartFrame = (int)(this.PERIPHERAL_TEST_START_SEC * this.FPS);
        peripheralEndFrame = peripheralStartFrame + (int)(this.PERIPHERAL_TEST_DURATION_SEC * this.FPS);

        // Update returns early until this is set; Start finishes before the first Update, so the
        // lines below still run before any frame logic.
        this.isStartRoutineComplete = true;

        mCanvas = GameObject.Find("Canvas");

        // Applies the stored eye offset from Main.mfssvepValidateParam; a direction other than
        // "left" or "right" leaves the canvas where the scene placed it.
        if (String.Compare("left", Main.mfssvepValidateParam.StimuliDirection) == 0)
        {
            this.TranslateLeftEye(Main.mfssvepValidateParam.LeftEyeXPosOffset, Main.mfssvepValidateParam.LeftEyeYPosOffset);
        }
        else if (String.Compare("right", Main.mfssvepValidateParam.StimuliDirection) == 0)
        {
            this.TranslateRightEye(Main.mfssvepValidateParam.RightEyeXPosOffset, Main.mfssvepValidateParam.RightEyeYPosOffset);
        }

        // Sent last, after all setup above has finished.
        Main.bluetoothSppServer.Call("SendStartStimuliResponse", true);
    }

    /// <summary>
    /// Builds the pie: for each ring it creates one radially filled wedge image per sector, sized
    /// by the ring's scale and rotated so the sectors tile the circle, and pairs each image with a
    /// Wedge component stored in wedge[ring][sector]. Every wedge image starts black.
    /// </summary>
    void MakePie()
    {

        // Rotation of the next wedge in degrees. It keeps running across rings, but after a full
        // ring it has dropped by exactly 360, so each ring starts at the same angle.
        float offset = 0;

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

        // Rows are allocated first so the loop below can fill rings in reverse order.
        wedge = new Wedge[this.totalRingNum][];

        for (int ringIdx = 0; ringIdx < this.totalRingNum; ringIdx++)
        {
            wedge[ringIdx] = new Wedge[this.totalSectorNumArr[ringIdx]];
        }

        // Rings are created from the last index down to 0; later UI siblings draw on top, so ring
        // 0's wedges are drawn over the others.
        for (int ringIdx = this.totalRingNum - 1; ringIdx >= 0; ringIdx--)
        {
            // When ringAngle[ringIdx] / 2 equals 27.5 the two tangents cancel, giving a diameter
            // of 2 * 450 = 900 and a scale of 1; other angles scale with the tangent of their half
            // angle.
            double ringDiameter = 2 * (450 / Math.Tan(MathUtils.ConvertToRadians(27.5)) * Math.Tan(MathUtils.ConvertToRadians(this.ringAngle[ringIdx] / 2)));

            float scale = (float)(ringDiameter) / 900F;

            print("Wedge Scale for ring[" + ringIdx + "]: " + scale);

            for (int sectorIdx = 0; sectorIdx < this.totalSectorNumArr[ringIdx]; sectorIdx++)
            {
                // Equal sectors: 8 sectors give 45 degrees each, a fill amount of 0.125, and an
                // offset that drops by 45 after each wedge.
                float sectorAngle = FULL_CIRCLE_DEGREE / totalSectorNumArr[ringIdx];

                print("Instantiating wedge..., values = " + sectorAngle);

                Image segment = Instantiate(wedgePrefab);

                // Passing false keeps the prefab's local layout under this transform instead of
                // preserving its world position.
                segment.transform.SetParent(this.transform, false);

                segment.color = Color.black;

                segment.fillAmount = sectorAngle / FULL_CIRCLE_DEGREE;

                segment.rectTransform.localScale = new Vector3(scale, scale, 1);

                // Rotation is set absolutely from the running offset, so each wedge starts where
                // the previous wedge's fill ended.
                segment.transform.rotation = Quaternion.Euler(new Vector3(0, 0, offset));

                offset -= segment.fillAmount * FULL_CIRCLE_DEGREE;

                // Each wedge adds another Wedge component to this same GameObject; that component
                // holds the image, frequency and pattern used by the render loop.
                wedge[ringIdx][sectorIdx] = gameObject.AddComponent<Wedge>();
                wedge[ringIdx][sectorIdx].Image = segment;

                valIdx++;
            }
        }

        this.IsPieMade = true;
    }

    int valIdx = 0;

    /// <summary>
    /// Gives each wedge a precomputed frame sequence looked up by its frequency from garrinixSeqData.
    /// The concatenated sequence is printed for each wedge.
    /// </summary>
    void InitMfssvepShortestLength(float[] frequencies, List<Dictionary<string, object>> garrinixSeqData)
    {
        // One index across all rings, so frequencies[k] belongs to the k-th wedge in
        // ring-then-sector order; more than 32 wedges would run past the array.
        int frequenciesIdx = 0;
        for (int ringIdx = 0; ringIdx < this.totalRingNum; ringIdx++)
        {
            for (int sectorIdx = 0; sectorIdx < this.totalSectorNumArr[ringIdx]; sectorIdx++)
            {
                print("Ring[" + ringIdx + "], Sector["+ sectorIdx + "]: " + frequencies[frequenciesIdx]);

                wedge[ringIdx][sectorIdx].Frequency = frequencies[frequenciesIdx];
                // The lookup key is the wedge's frequency, so wedges with equal frequencies are
                // given sequences for the same key.
                wedge[ringIdx][sectorIdx].PatternArray = GarrinixSequenceReader.GetFrameSequence(frequencies[frequenciesIdx], garrinixSeqData);

                frequenciesIdx++;

                // Concatenates the pattern values into one string only for the printed log; it has
                // no effect on the wedges.
                string phaseVal = String.Empty;
                for (int sequenceIdx = 0; sequenceIdx < wedge[ringIdx][sectorIdx].PatternArray.Length; sequenceIdx++)
                {
                    phaseVal += wedge[ringIdx][sectorIdx].PatternArray[sequenceIdx];
                }

                print(phaseVal);
            }
        }
    }

    /// <summary>
    /// Same ring-then-sector walk as the ShortestLength init, but each wedge's pattern is generated
    /// from its frequency for the given duration and frame rate instead of being looked up.
    /// </summary>
    void InitMfssvepSineWave(float[] frequencies, float stimuliDuration, int fps)
    {
        int frequenciesIdx = 0;
        for (int ringIdx = 0; ringIdx < this.totalRingNum; ringIdx++)
        {
            for (int sectorIdx = 0; sectorIdx < this.totalSectorNumArr[ringIdx]; sectorIdx++)
            {
                print("Ring[" + ringIdx + "], Sector[" + sectorIdx + "]: " + frequencies[frequenciesIdx]);

                wedge[ringIdx][sectorIdx].Frequency = frequencies[frequenciesIdx];
                wedge[ringIdx][sectorIdx].PatternArray = PatternArrayGenerator.GetPatternArraySineWave(frequencies[frequenciesIdx],
                                                                                                       stimuliDuration,
                                                                                                       fps,
                                                                                                       false);

                frequenciesIdx++;
            }
        }
    }

    /// <summary>
    /// Sets the frequency slots and target positions for the given pattern, then calls MakePie
    /// regardless of IsPieMade, which instantiates a new set of wedge images and replaces the wedge
    /// array; the new wedges get no pattern arrays in this method.
    /// </summary>
    void ChangeTargetPattern(TargetPattern targetPattern)
    {
        frequencies = new float[32];

        switch (targetPattern)
        {
            case TargetPattern.PATTERN_1:
                {
                    frequencies[1] = 11f;
                    frequencies[12] = 9f;
                    frequencies[16] = 10f;
                    frequencies[26] = 8f;

                    PeripheralTargetInstance[0].SetPosition(new Vector3(25f, -21f, 0f));
                    PeripheralTargetInstance[1].SetPosition(new Vector3(55f, 130f, 0f));
                    PeripheralTargetInstance[2].SetPosition(new Vector3(-55f, -130f, 0f));
                    PeripheralTargetInstance[3].SetPosition(new Vector3(-232f, 96f, 0f));
                    break;
                }
            case TargetPattern.PATTERN_2:
                {
                    frequencies[4] = 10f;
                    frequencies[8] = 11f;
                    frequencies[14] = 9f;
                    frequencies[18] = 8f;

                    PeripheralTargetInstance[0].SetPosition(new Vector3(32f, 74f, 0f));
                    PeripheralTargetInstance[1].SetPosition(new Vector3(-32f, -80f, 0f));
                    PeripheralTargetInstance[2].SetPosition(new Vector3(-124f, 60f, 0f));
                    PeripheralTargetInstance[3].SetPosition(new Vector3(129f, -60f, 0f));
                    break;
                }
        }

        MakePie();
    }

    /// <summary>
    /// Switches protocol directly: the frame counter and state are reset and the pattern set to
    /// PATTERN_1 without going through ChangeState, so no exit work or event write happens.
    /// </summary>
    void ChangeProtocol(Protocol targetProtocol)
    {
        this.frameCounter = 0;
        this.mState = State.IDLE;
        this.mTargetPattern = TargetPattern.PATTERN_1;

        switch (targetProtocol)
        {
            case Protocol.PROTOCOL_1: {
                    mProtocol = Protocol.PROTOCOL_1;
                } break;

            case Protocol.PROTOCOL_2: {
                    mProtocol = Protocol.PROTOCOL_2;
                } break;

            case Protocol.PROTOCOL_3: {
                    mProtocol = Protocol.PROTOCOL_3;
                } break;

            case Protocol.PROTOCOL_1P: {
                    mProtocol = Protocol.PROTOCOL_1P;
                } break;

            case Protocol.PROTOCOL_2P: {
                    mProtocol = Protocol.PROTOCOL_2P;
                } break;

            case Protocol.PROTOCOL_3P: {
                    mProtocol = Protocol.PROTOCOL_3P;
                } break;
        }
    }

    /// <summary>
    /// Changes the session phase and resets the frame counter. The switch looks at the phase being
    /// left: leaving BEGIN loads the first trial, so the trial list must hold at least one trial,
    /// because PrepareAndSetTrial reads the fields of what it is given.
    /// </summary>
    void ChangeSuperState(SuperState targetSuperState)
    {
        this.frameCounter = 0;

        switch (this.mSuperState)
        {
            case SuperState.BEGIN:
                CurrentTrial = _GetNextTrial();
                PrepareAndSetTrial(CurrentTrial);
                break;
        }

        mSuperState = targetSuperState;
    }

    /// <summary>
    /// Stores the new idle sub-state and, for protocols 2 and 2P only, writes the first flash code
    /// on START and the second on END; switching back to IDLE writes nothing.
    /// </summary>
    void ChangeIdleSubState(IdleSubState targetIdleSubState)
    {
        this.mIdleSubState = targetIdleSubState;

        switch (this.mIdleSubState)
        {
            case IdleSubState.START:
                switch (this.mProtocol)
                {
                    case Protocol.PROTOCOL_2:
                    case Protocol.PROTOCOL_2P:
                        evWriter.Write(Event.PROTOCOL_2_FLASH_1);
                        break;
                }
                break;

            case IdleSubState.END:
                switch (this.mProtocol)
                {
                    case Protocol.PROTOCOL_2:
                    case Protocol.PROTOCOL_2P:
                        evWriter.Write(Event.PROTOCOL_2_FLASH_2);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Stores the new peripheral sub-state and writes the protocol's onset code on START and offset
    /// code on END; base protocols and the return to STIMULI_PERIPHERAL_IDLE write nothing.
    /// </summary>
    void ChangeSubState(SubState targetSubState)
    {
        this.mSubState = targetSubState;

        switch (this.mSubState)
        {
            case SubState.STIMULI_PERIPHERAL_START:
                {
                    switch (this.mProtocol)
                    {
                        case Protocol.PROTOCOL_1P:
                            evWriter.Write(Event.PROTOCOL_1_PERIPHERAL_ONSET);
                            break;
                        case Protocol.PROTOCOL_2P:
                            evWriter.Write(Event.PROTOCOL_2_PERIPHERAL_ONSET);
                            break;
                        case Protocol.PROTOCOL_3P:
                            evWriter.Write(Event.PROTOCOL_3_PERIPHERAL_ONSET);
                            break;
                    }
                }
                break;

            case SubState.STIMULI_PERIPHERAL_END:
                {
                    switch (this.mProtocol)
                    {
                        case Protocol.PROTOCOL_1P:
                            evWriter.Write(Event.PROTOCOL_1_PERIPHERAL_ONSET_OFF);
                            break;
                        case Protocol.PROTOCOL_2P:
                            evWriter.Write(Event.PROTOCOL_2_PERIPHERAL_ONSET_OFF);
                            break;
                        case Protocol.PROTOCOL_3P:
                            evWriter.Write(Event.PROTOCOL_3_PERIPHERAL_ONSET_OFF);
                            break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Per-trial transition. Leaving STIMULI resets and hides every wedge, hides the crosshair and
    /// loads the next trial; entering IDLE writes the protocol onset code, and entering STIMULI
    /// shows the crosshair, counts the epoch and writes the protocol and pattern code.
    /// </summary>
    void ChangeState(State targetState)
    {
        State previousState = this.mState;

        switch (previousState)
        {
            case State.STIMULI:

                for (int ringIdx = 0; ringIdx < this.totalRingNum; ringIdx++)
                {
                    for (int sectorIdx = 0; sectorIdx < this.totalSectorNumArr[ringIdx]; sectorIdx++)
                    {
                        // Every wedge is reset and hidden so nothing flickers during the following
                        // IDLE period.
                        wedge[ringIdx][sectorIdx].reset();
                        wedge[ringIdx][sectorIdx].hide();
                    }
                }

                RedCenterCrosshairInstance.hide();

                // Loaded here, at the end of STIMULI, so the new trial's protocol and pattern are
                // already active when the IDLE onset event below is written.
                CurrentTrial = _GetNextTrial();
                if (CurrentTrial == null)
                {
                    // Out of trials: mState stays STIMULI and the session moves to END. The caller
                    // in Update then sets the frame counter and continues its loop, which runs the
                    // END branch in the same frame.
                    mSuperState = SuperState.END;
                    return;
                }

                this.PrepareAndSetTrial(CurrentTrial);

                break;
        }

        this.mState = targetState;

        // Most callers in Update set it to 1 right after this returns.
        this.frameCounter = 0;

        switch (this.mState)
        {
            // Each P protocol writes the same onset code as its base protocol.
            case State.IDLE:

                switch (this.mProtocol)
                {
                    case Protocol.PROTOCOL_1:
                        evWriter.Write(Event.PROTOCOL_1_ONSET);
                        break;
                    case Protocol.PROTOCOL_2:
                        evWriter.Write(Event.PROTOCOL_2_ONSET);
                        break;
                    case Protocol.PROTOCOL_3:
                        evWriter.Write(Event.PROTOCOL_3_ONSET);
                        break;
                    case Protocol.PROTOCOL_1P:
                        evWriter.Write(Event.PROTOCOL_1_ONSET);
                        break;
                    case Protocol.PROTOCOL_2P:
                        evWriter.Write(Event.PROTOCOL_2_ONSET);
                        break;
                    case Protocol.PROTOCOL_3P:
                        evWriter.Write(Event.PROTOCOL_3_ONSET);
                        break;
                }
                break;
            case State.STIMULI:

                this.RedCenterCrosshairInstance.show();
                // Counted on every STIMULI entry; Update's STIMULI branches compare it against
                // STIMULI_TOTAL_EPOCH.
                this.stimuliEpochIdx += 1;

                switch (this.mProtocol)
                {
                    case Protocol.PROTOCOL_1:

                        switch (this.mTargetPattern)
                        {
                            case TargetPattern.PATTERN_1:
                                evWriter.Write(Event.PROTOCOL_1_PATTERN_1);
                                break;
                            case TargetPattern.PATTERN_2:
                                evWriter.Write(Event.PROTOCOL_1_PATTERN_2);
                                break;
                        }

                        break;
                    case Protocol.PROTOCOL_2:

                        switch (this.mTargetPattern)
                        {
                            case TargetPattern.PATTERN_1:
                                evWriter.Write(Event.PROTOCOL_2_PATTERN_1);
                                break;
                            case TargetPattern.PATTERN_2:
                                evWriter.Write(Event.PROTOCOL_2_PATTERN_2);
                                break;
                        }

                        break;
                    case Protocol.PROTOCOL_3:

                        switch (this.mTargetPattern)
                        {
                            case TargetPattern.PATTERN_1:
                                evWriter.Write(Event.PROTOCOL_3_PATTERN_1);
                                break;
                            case TargetPattern.PATTERN_2:
                                evWriter.Write(Event.PROTOCOL_3_PATTERN_2);
                                break;
                        }

                        break;
                    case Protocol.PROTOCOL_1P:

                        switch (this.mTargetPattern)
                        {
                            case TargetPattern.PATTERN_1:
                                evWriter.Write(Event.PROTOCOL_1_PATTERN_1);
                                break;
                            case TargetPattern.PATTERN_2:
                                evWriter.Write(Event.PROTOCOL_1_PATTERN_2);
                                break;
                        }

                        break;
                    case Protocol.PROTOCOL_2P:

                        switch (this.mTargetPattern)
                        {
                            case TargetPattern.PATTERN_1:
                                evWriter.Write(Event.PROTOCOL_2_PATTERN_1);
                                break;
                            case TargetPattern.PATTERN_2:
                                evWriter.Write(Event.PROTOCOL_2_PATTERN_2);
                                break;
                        }

                        break;
                    case Protocol.PROTOCOL_3P:

                        switch (this.mTargetPattern)
                        {
                            case TargetPattern.PATTERN_1:
                                evWriter.Write(Event.PROTOCOL_3_PATTERN_1);
                                break;
                            case TargetPattern.PATTERN_2:
                                evWriter.Write(Event.PROTOCOL_3_PATTERN_2);
                                break;
                        }

                        break;
                }
                break;
        }

        Logger.Print("Switched from STATE: " + previousState.ToString() + " to STATE: " + targetState.ToString());
    }

    /// <summary>
    /// Shows currCountdownSec and then decrements it, so each call displays one less than the
    /// previous call.
    /// </summary>
    private void CountdownTimer()
    {
        CountdownText.text = currCountdownSec + string.Empty;
        currCountdownSec--;
    }

    /// <summary>
    /// Runs once per rendered frame. Bluetooth commands are handled first, even before Start's
    /// setup flag is checked; then a loop runs the state machine. The loop ends with frameCounter++
    /// and break, so it normally runs once, but a transition ending in continue re-enters the
    /// switch in the same frame with the new state and skips the increment, so the new phase
    /// handles its first frame immediately.
    /// </summary>
    void Update()
    {

        command = Main.bluetoothSppServer.Call<string>("GetVisualStimuliCommand");
        if (command.Length > 0)
        {
            if (String.Compare("visual_stimuli_left_eye_pos", command) == 0)
            {
                args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
                Main.bluetoothSppServer.Call("ClearData");
                // Parsed with the invariant culture, so a dot is the decimal separator whatever
                // the device locale; fewer than two parameters or a non-numeric value throws.
                float xPosOffset = float.Parse(args[0], CultureInfo.InvariantCulture);
                float yPosOffset = float.Parse(args[1], CultureInfo.InvariantCulture);

                print("left eye xPos: " + xPosOffset);
                print("left eye yPos: " + yPosOffset);

                // The offset sets the canvas position rather than adding to it, so repeated
                // commands do not accumulate.
                this.TranslateLeftEye(xPosOffset, yPosOffset);
            }
            else
            if (String.Compare("visual_stimuli_right_eye_pos", command) == 0)
            {
                args = Main.bluetoothSppServer.Call<string[]>("GetVisualStimuliParam");
                Main.bluetoothSppServer.Call("ClearData");
                float xPosOffset = float.Parse(args[0], CultureInfo.InvariantCulture);
                float yPosOffset = float.Parse(args[1], CultureInfo.InvariantCulture);

                print("right eye xPos: " + xPosOffset);
                print("right eye yPos: " + yPosOffset);

                this.TranslateRightEye(xPosOffset, yPosOffset);
            }
            else
            if (String.Compare("stop_stimuli", command) == 0)
            {
                print("Stopping mfssvep scene!");
                print("Loading Blank placeholder scene...");
                Main.bluetoothSppServer.Call("SendStopStimuliResponse", true);
                Main.bluetoothSppServer.Call("ClearData");
                // LoadScene takes effect in the next frame, so the rest of this Update still runs
                // once.
                SceneManager.LoadScene("Blank");
            }
        }

        // A single-pass loop used as a restartable block; see the continue statements in the
        // transitions below.
        while (true)
        {
            if (!this.isStartRoutineComplete)
            {
                return;
            }

            // GetKey is true on every frame the key is held, not only on the frame it is pressed.
            if (Input.GetKey(KeyCode.Return))
            {
                SceneManager.LoadScene("menu");
            }

            if (Input.GetKey("1"))
            {
                print("Loading Pattern A...");
                SceneManager.LoadScene("level01-osvr-glaucoma-pattern-a");
            }

            if (Input.GetKey("2"))
            {
                print("Loading Pattern B...");
                SceneManager.LoadScene("level01-osvr-glaucoma-pattern-b");
            }

            // The change applies on every frame the arrow is held: one second at 90 FPS changes X
            // and Y by 0.9 each, and Z is left alone.
            if (Input.GetKey(KeyCode.UpArrow))
            {
                Vector3 tempScale = pieCanvas.transform.localScale;

                tempScale.x += SCALE_STEP;
                tempScale.y += SCALE_STEP;

                pieCanvas.transform.localScale = tempScale;
            }

            if (Input.GetKey(KeyCode.DownArrow))
            {
                Vector3 cachedScale = pieCanvas.transform.localScale;

                cachedScale.x -= SCALE_STEP;
                cachedScale.y -= SCALE_STEP;

                pieCanvas.transform.localScale = cachedScale;
            }

            // Logs a timestamp once per frame, only when Start created the logger.
            if (frameUpdateTimeLogger != null)
            {
                frameUpdateTimeLogger.LogCurrentTimeMicro();
            }

            switch (this.mSuperState)
            {
                case SuperState.BEGIN:

                    // With 3 s at 90 FPS this holds up to frame 270, and integer division shows 3
                    // for frames 1 to 89, 2 for 90 to 179, 1 for 180 to 269 and 0 at frame 270.
                    if (frameCounter <= TOTAL_COUNTDOWN_SEC * this.FPS)
                    {
                        CountdownText.text = (currCountdownSec - frameCounter / FPS) + string.Empty;
                    }
                    else
                    {
                        CountdownText.text = string.Empty;
                        // Leaving BEGIN loads and prepares the first trial, ChangeState(IDLE)
                        // writes its onset event, and continue starts the IDLE branch in this same
                        // frame.
                        ChangeSuperState(SuperState.TRIAL);
                        ChangeState(State.IDLE);
                        frameCounter = 1;
                        continue;
                    }
                    break;

                case SuperState.TRIAL:

                    switch (this.mProtocol)
                    {
                        case Protocol.PROTOCOL_1:

                            // IDLE -> STIMULI -> IDLE -> STIMULI ... 
                            switch (this.mState)
                            {
                                // Protocol 1 keeps the crosshair on through IDLE, and ChangeState
                                // keeps it on through STIMULI, so only the wedges flicker.
                                case State.IDLE:
                                    Logger.Print("frame counter=" + this.frameCounter);
                                    // Frames 1 to 90 with the defaults stay in IDLE; frame 91
                                    // switches to STIMULI and renders the first stimuli frame at
                                    // once.
                                    if (this.frameCounter <= this.IDLE_DURATION_SEC * this.FPS)
                                    {
                                        this.RedCenterCrosshairInstance.show();
                                    }
                                    else
                                    {
                                        ChangeState(State.STIMULI);
                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;

                                case State.STIMULI:
                                    Logger.Print("frame counter=" + this.frameCounter);
                                    // Each stimuli frame advances every wedge one pattern step;
                                    // frame 451 with the defaults leaves STIMULI, which also loads
                                    // the next trial.
                                    if (this.stimuliEpochIdx <= this.STIMULI_TOTAL_EPOCH)
                                    {
                                        if (this.frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                                        {
                                            RenderTargetStimuli();
                                        }
                                        else
                                        {
                                            ChangeState(State.IDLE);
                                            frameCounter = 1;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // this is for the last epoch
                                        ChangeState(State.IDLE);
                                    }
                                    break;
                            }
                            break;

                        // Protocol 2 splits IDLE into dot, crosshair flash and dot again, using
                        // the idle sub-state and the frame bounds computed in Start.
                        case Protocol.PROTOCOL_2:

                            // IDLE -> STIMULI -> IDLE -> STIMULI ... 
                            switch (this.mState)
                            {
                                case State.IDLE:

                                    if (this.frameCounter <= IDLE_DURATION_SEC * FPS)
                                    {
                                        switch (this.mIdleSubState)
                                        {
                                            case IdleSubState.IDLE:

                                                // With the defaults the dot shows for frames 1 to
                                                // 45; at frame 46 the sub-state becomes START and
                                                // continue draws the crosshair in the same frame; at
                                                // frame 64 it becomes END and the dot returns until
                                                // frame 91 ends IDLE.
                                                if (this.frameCounter > PROTOCOL_2_CENTER_CROSSHAIR_SHOW_START_FRAME &&
                                                    this.frameCounter <= PROTOCOL_2_CENTER_CROSSHAIR_SHOW_END_FRAME)
                                                {
                                                    this.ChangeIdleSubState(IdleSubState.START);
                                                    this.RedCenterDotInstance.hide();
                                                    continue;
                                                }
                                                else
                                                {
                                                    this.RedCenterDotInstance.show();
                                                }


                                                break;

                                            case IdleSubState.START:

                                                this.RedCenterCrosshairInstance.show();

                                                if (this.frameCounter > PROTOCOL_2_CENTER_CROSSHAIR_SHOW_END_FRAME)
                                                {
                                                    this.ChangeIdleSubState(IdleSubState.END);
                                                    this.RedCenterCrosshairInstance.hide();
                                                    this.RedCenterDotInstance.show();
                                                    continue;
                                                }

                                                break;

                                            case IdleSubState.END:

                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // The sub-state goes back to IDLE before leaving so the
                                        // next trial's idle period starts from the dot again.
                                        this.ChangeIdleSubState(IdleSubState.IDLE);

                                        ChangeState(State.STIMULI);

                                        this.RedCenterDotInstance.hide();

                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;

                                case State.STIMULI:

                                    if (this.stimuliEpochIdx <= this.STIMULI_TOTAL_EPOCH)
                                    {
                                        if (this.frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                                        {
                                            RenderTargetStimuli();
                                        }
                                        else
                                        {
                                            // Hidden before the transition; ChangeState hides it
                                            // again when leaving STIMULI.
                                            this.RedCenterCrosshairInstance.hide();
                                            ChangeState(State.IDLE);
                                            frameCounter = 1;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        this.RedCenterCrosshairInstance.hide();
                                        ChangeState(State.IDLE);
                                        frameCounter = 1;
                                        continue;
                                    }

                                    break;
                            }
                            break;

                        // Protocol 3 flickers the crosshair from its own pattern in both IDLE and
                        // STIMULI, by the same show and hide rule as FlickerCenterCrosshair.
                        case Protocol.PROTOCOL_3:

                            // IDLE -> STIMULI -> IDLE -> STIMULI ... 
                            switch (this.mState)
                            {
                                case State.IDLE:
                                    if (this.frameCounter <= this.IDLE_DURATION_SEC * this.FPS)
                                    {

                                        // A positive next value shows the crosshair and zero or
                                        // below hides it; when the pattern is used up it is reset
                                        // and read again, so it loops.
                                        if (this.RedCenterCrosshairInstance.hasRemainingPattern())
                                        {
                                            if (this.RedCenterCrosshairInstance.getNextPatternArray() <= 0)
                                            {
                                                this.RedCenterCrosshairInstance.hide();
                                            }
                                            else
                                            {
                                                this.RedCenterCrosshairInstance.show();
                                            }
                                        }
                                        else
                                        {
                                            this.RedCenterCrosshairInstance.reset();

                                            if (this.RedCenterCrosshairInstance.getNextPatternArray() <= 0)
                                            {
                                                this.RedCenterCrosshairInstance.hide();
                                            }
                                            else
                                            {
                                                this.RedCenterCrosshairInstance.show();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ChangeState(State.STIMULI);
                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;

                                case State.STIMULI:
                                    if (this.stimuliEpochIdx <= this.STIMULI_TOTAL_EPOCH)
                                    {
                                        if (this.frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                                        {
                                            RenderTargetStimuli();
                                        }
                                        else
                                        {
                                            ChangeState(State.IDLE);
                                            frameCounter = 1;
                                            continue;
                                        }

                                        // Reached only on frames that rendered the wedges; the
                                        // transition path continues before this call.
                                        this.FlickerCenterCrosshair();
                                    }
                                    else
                                    {
                                        // this is for the last epoch
                                        ChangeState(State.IDLE);
                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;
                            }
                            break;

                        // Protocol 1P is protocol 1 plus the peripheral targets inside STIMULI.
                        case Protocol.PROTOCOL_1P:

                            // IDLE -> STIMULI -> IDLE -> STIMULI ... 
                            switch (this.mState)
                            {
                                case State.IDLE:

                                    if (this.frameCounter <= IDLE_DURATION_SEC * FPS)
                                    {
                                        this.RedCenterCrosshairInstance.show();
                                    }
                                    else
                                    {
                                        ChangeState(State.STIMULI);
                                        frameCounter = 1;
                                        continue;
                                    }
                                    

                                    break;

                                case State.STIMULI:

                                    if (this.stimuliEpochIdx <= this.STIMULI_TOTAL_EPOCH)
                                    {
                                        if (this.frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                                        {
                                            RenderTargetStimuli();
                                        }
                                        else
                                        {
                                            ChangeState(State.IDLE);
                                            frameCounter = 1;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // this is for the last epoch
                                        ChangeState(State.IDLE);
                                        frameCounter = 1;
                                        continue;
                                    }

                                    // The peripheral sub-state machine runs only after
                                    // RenderTargetStimuli has drawn this frame. A sub-state change
                                    // goes straight on to the new sub-state's case, so the wedges
                                    // are drawn once in that frame.
                                    switch (this.mSubState)
                                    {
                                        case SubState.STIMULI_PERIPHERAL_IDLE:

                                            // With the defaults frame 271 enters START and shows
                                            // the targets in the same pass, frames 272 to 288 keep
                                            // them shown, and frame 289 goes to END, hides them
                                            // and returns to STIMULI_PERIPHERAL_IDLE.
                                            if (this.frameCounter > peripheralStartFrame &&
                                                this.frameCounter <= peripheralEndFrame)
                                            {
                                                ChangeSubState(SubState.STIMULI_PERIPHERAL_START);
                                                goto case SubState.STIMULI_PERIPHERAL_START;
                                            }

                                            break;

                                        case SubState.STIMULI_PERIPHERAL_START:

                                            foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
                                            {
                                                PeripheralTarget.show();
                                            }

                                            if (this.frameCounter > peripheralEndFrame)
                                            {
                                                ChangeSubState(SubState.STIMULI_PERIPHERAL_END);
                                                goto case SubState.STIMULI_PERIPHERAL_END;
                                            }

                                            break;

                                        case SubState.STIMULI_PERIPHERAL_END:

                                            foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
                                            {
                                                PeripheralTarget.hide();
                                            }

                                            ChangeSubState(SubState.STIMULI_PERIPHERAL_IDLE);

                                            break;
                                    }
                                    break;
                            }
                            break;

                        // Protocol 2P combines the protocol 2 idle flash with the peripheral
                        // window; its peripheral switch sits inside the epoch check, after the
                        // render step.
                        case Protocol.PROTOCOL_2P:

                            // IDLE -> STIMULI -> IDLE -> STIMULI ... 
                            switch (this.mState)
                            {
                                case State.IDLE:

                                    if (this.frameCounter <= IDLE_DURATION_SEC * FPS)
                                    {
                                        switch (this.mIdleSubState)
                                        {
                                            case IdleSubState.IDLE:

                                                if (this.frameCounter > PROTOCOL_2_CENTER_CROSSHAIR_SHOW_START_FRAME &&
                                                    this.frameCounter <= PROTOCOL_2_CENTER_CROSSHAIR_SHOW_END_FRAME)
                                                {
                                                    this.ChangeIdleSubState(IdleSubState.START);
                                                    this.RedCenterDotInstance.hide();
                                                    continue;
                                                }
                                                else
                                                {
                                                    this.RedCenterDotInstance.show();
                                                }


                                                break;

                                            case IdleSubState.START:

                                                this.RedCenterCrosshairInstance.show();

                                                if (this.frameCounter > PROTOCOL_2_CENTER_CROSSHAIR_SHOW_END_FRAME)
                                                {
                                                    this.ChangeIdleSubState(IdleSubState.END);
                                                    this.RedCenterCrosshairInstance.hide();
                                                    this.RedCenterDotInstance.show();
                                                    continue;
                                                }

                                                break;

                                            case IdleSubState.END:

                                                break;
                                        }
                                    }
                                    else
                                    {
                                        this.ChangeIdleSubState(IdleSubState.IDLE);

                                        ChangeState(State.STIMULI);
                                        
                                        this.RedCenterDotInstance.hide();

                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;

                                case State.STIMULI:

                                    if (this.stimuliEpochIdx <= this.STIMULI_TOTAL_EPOCH)
                                    {
                                        if (this.frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                                        {
                                            RenderTargetStimuli();
                                        }
                                        else
                                        {
                                            this.RedCenterCrosshairInstance.hide();
                                            ChangeState(State.IDLE);
                                            frameCounter = 1;
                                            continue;
                                        }

                                        // Same peripheral window as protocol 1P, run only on
                                        // frames that rendered the wedges.
                                        switch (this.mSubState)
                                        {
                                            case SubState.STIMULI_PERIPHERAL_IDLE:

                                                if (this.frameCounter > peripheralStartFrame &&
                                                    this.frameCounter <= peripheralEndFrame)
                                                {
                                                    ChangeSubState(SubState.STIMULI_PERIPHERAL_START);
                                                    goto case SubState.STIMULI_PERIPHERAL_START;
                                                }

                                                break;

                                            case SubState.STIMULI_PERIPHERAL_START:

                                                foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
                                                {
                                                    PeripheralTarget.show();
                                                }

                                                if (this.frameCounter > peripheralEndFrame)
                                                {
                                                    ChangeSubState(SubState.STIMULI_PERIPHERAL_END);
                                                    goto case SubState.STIMULI_PERIPHERAL_END;
                                                }

                                                break;

                                            case SubState.STIMULI_PERIPHERAL_END:

                                                foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
                                                {
                                                    PeripheralTarget.hide();
                                                }

                                                ChangeSubState(SubState.STIMULI_PERIPHERAL_IDLE);

                                                break;
                                        }
                                    }
                                    else
                                    {
                                        this.RedCenterCrosshairInstance.hide();
                                        ChangeState(State.IDLE);
                                        frameCounter = 1;
                                        continue;
                                    }

                                    break;
                            }
                            break;

                        // Protocol 3P combines protocol 3's crosshair flicker with the peripheral
                        // window.
                        case Protocol.PROTOCOL_3P:

                            // IDLE -> STIMULI -> IDLE -> STIMULI ... 
                            switch (this.mState)
                            {
                                case State.IDLE:
                                    if (this.frameCounter <= this.IDLE_DURATION_SEC * this.FPS)
                                    {

                                        if (this.RedCenterCrosshairInstance.hasRemainingPattern())
                                        {
                                            if (this.RedCenterCrosshairInstance.getNextPatternArray() <= 0)
                                            {
                                                this.RedCenterCrosshairInstance.hide();
                                            }
                                            else
                                            {
                                                this.RedCenterCrosshairInstance.show();
                                            }
                                        }
                                        else
                                        {
                                            this.RedCenterCrosshairInstance.reset();

                                            if (this.RedCenterCrosshairInstance.getNextPatternArray() <= 0)
                                            {
                                                this.RedCenterCrosshairInstance.hide();
                                            }
                                            else
                                            {
                                                this.RedCenterCrosshairInstance.show();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ChangeState(State.STIMULI);
                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;

                                case State.STIMULI:
                                    if (this.stimuliEpochIdx <= this.STIMULI_TOTAL_EPOCH)
                                    {
                                        if (this.frameCounter <= STIMULI_STATE_TOTAL_FRAMES)
                                        {
                                            RenderTargetStimuli();
                                        }
                                        else
                                        {
                                            ChangeState(State.IDLE);
                                            frameCounter = 1;
                                            continue;
                                        }

                                        // The crosshair advances before the peripheral switch, so
                                        // wedges, crosshair and targets all update once per
                                        // stimuli frame.
                                        this.FlickerCenterCrosshair();

                                        switch (this.mSubState)
                                        {
                                            case SubState.STIMULI_PERIPHERAL_IDLE:

                                                if (this.frameCounter > peripheralStartFrame &&
                                                    this.frameCounter <= peripheralEndFrame)
                                                {
                                                    ChangeSubState(SubState.STIMULI_PERIPHERAL_START);
                                                    goto case SubState.STIMULI_PERIPHERAL_START;
                                                }

                                                break;

                                            case SubState.STIMULI_PERIPHERAL_START:

                                                foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
                                                {
                                                    PeripheralTarget.show();
                                                }

                                                if (this.frameCounter > peripheralEndFrame)
                                                {
                                                    ChangeSubState(SubState.STIMULI_PERIPHERAL_END);
                                                    goto case SubState.STIMULI_PERIPHERAL_END;
                                                }

                                                break;

                                            case SubState.STIMULI_PERIPHERAL_END:

                                                foreach (PeripheralTarget PeripheralTarget in PeripheralTargetInstance)
                                                {
                                                    PeripheralTarget.hide();
                                                }

                                                ChangeSubState(SubState.STIMULI_PERIPHERAL_IDLE);

                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // this is for the last epoch
                                        ChangeState(State.IDLE);
                                        frameCounter = 1;
                                        continue;
                                    }
                                    break;
                            }

                            break;
                    }
                    break;

                // Runs once: the phase moves to POST_END so this branch is not repeated, the event
                // file is closed, and the Bluetooth side is told the stimulus stopped before the
                // Blank scene loads.
                case SuperState.END:
                    this.UITextWriter.AppendText("SESSION END!");
                    CountdownText.text = "End of Session!";
                    ChangeSuperState(SuperState.POST_END);

                    // Closed here, and OnDestroy skips a second close because the phase is now
                    // POST_END.
                    evWriter.Close();
                    Debug.Log("Event log file saved!");

                    Main.bluetoothSppServer.Call("SendStopStimuliResponse", true);
                    SceneManager.LoadScene("Blank");
                    break;

                case SuperState.POST_END:
                    break;
            }

            // Reached only by a pass that did not continue; a continue restarts the loop without
            // counting the frame.
            this.frameCounter++;
            break;
        }
    }

    /// <summary>
    /// Advances the crosshair's looping pattern by one step: a positive value shows it, zero or
    /// below hides it, and when the pattern is used up it is reset and its first value read in the
    /// same call.
    /// </summary>
    void FlickerCenterCrosshair()
    {
        {
            if (this.RedCenterCrosshairInstance.hasRemainingPattern())
            {
                if (this.RedCenterCrosshairInstance.getNextPatternArray() <= 0)
                {
                    this.RedCenterCrosshairInstance.hide();
                }
                else
                {
                    this.RedCenterCrosshairInstance.show();
                }
            }
            else
            {
                this.RedCenterCrosshairInstance.reset();

                if (this.RedCenterCrosshairInstance.getNextPatternArray() <= 0)
                {
                    this.RedCenterCrosshairInstance.hide();
                }
                else
                {
                    this.RedCenterCrosshairInstance.show();
                }
            }
        }
    }

    /// <summary>
    /// Advances every wedge by one pattern step per call, showing it for a positive value and
    /// hiding it otherwise. A wedge whose pattern has run out is reset and read again, so a pattern
    /// shorter than the stimuli period repeats instead of stopping.
    /// </summary>
    void RenderTargetStimuli()
    {
        for (int ringIdx = 0; ringIdx < this.totalRingNum; ringIdx++)
        {
            for (int sectorIdx = 0; sectorIdx < this.totalSectorNumArr[ringIdx]; sectorIdx++)
            {
                if (wedge[ringIdx][sectorIdx].hasRemainingPattern())
                {
                    if (wedge[ringIdx][sectorIdx].getNextPatternArray() <= 0)
                    {
                        wedge[ringIdx][sectorIdx].hide();
                    }
                    else
                    {
                        wedge[ringIdx][sectorIdx].show();
                    }
                }
                else
                {
                    wedge[ringIdx][sectorIdx].reset();

                    if (wedge[ringIdx][sectorIdx].getNextPatternArray() <= 0)
                    {
                        wedge[ringIdx][sectorIdx].hide();
                    }
                    else
                    {
                        wedge[ringIdx][sectorIdx].show();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The frame logger exists only when LOG_FRAME_UPDATE was true at Start. The event file is
    /// closed here when the session is left before its END branch closed it.
    /// </summary>
    void OnDestroy()
    {
        if (frameUpdateTimeLogger != null)
        {
            frameUpdateTimeLogger.CloseLog();
        }

        // POST_END means the END branch already closed the file; any other phase, such as leaving
        // by stop_stimuli or a key press, closes it here.
        if (this.mSuperState != SuperState.POST_END)
        {
            evWriter.Close();
        }
    }

    /// <summary>
    /// Turns a wedge image about Z by velocity degrees, added to its current world Euler angle.
    /// </summary>
    void Rotate(Wedge wedge, float velocity)
    {
        Vector3 imgRotation = wedge.Image.transform.rotation.eulerAngles;

        imgRotation.z += velocity;

        wedge.Image.transform.rotation = Quaternion.Euler(imgRotation);
    }

    /// <summary>
    /// Places the canvas for the left eye: X is the left base plus xPos, Y is yPos, Z is 0; the
    /// position is printed before and after the move.
    /// </summary>
    private void TranslateLeftEye(float xPos, float yPos)
    {
        print(mCanvas.transform.position);
        Vector3 v = new Vector3(xPos + DEFAULT_LEFT_X_POS_OFFSET,
                            yPos,
                            0);
        mCanvas.transform.position = v;
        print(mCanvas.transform.position);
    }

    /// <summary>
    /// Right-eye counterpart; X is the right base plus xPos.
    /// </summary>
    private void TranslateRightEye(float xPos, float yPos)
    {
        print(mCanvas.transform.position);
        Vector3 v = new Vector3(xPos + DEFAULT_RIGHT_X_POS_OFFSET,
                                yPos,
                                0);
        mCanvas.transform.position = v;
        print(mCanvas.transform.position);
    }
    #endregion

    #region instance properties

    /// <summary>
    /// Set by MakePie; PrepareAndSetTrial checks it so the pie is built only on the first trial.
    /// </summary>
    private bool IsPieMade;

    #endregion
}
