/*
 * Drives the Blank scene with start_stimuli messages and checks which scene it loads and what
 * parameters it stores in Main. The checks are made under a comma-decimal culture. The file then
 * runs an mfssvep session frame by frame, comparing wedge colours and photosensor sprites with the
 * pattern generators. It also checks the calibration hold. For every test type, it checks that
 * eye-position messages move the stimulus by a fixed per-eye x shift and that stop_stimuli returns
 * to Blank.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// {0} is the calibration flag; the tokens after it give a repeat count of 2, comma-ended ring
    /// and angle lists, eight frequencies, and eye offsets of 0.5 and 0.2 for the left eye.
    /// </summary>
    private const string Mfssvep = "start_stimuli mfssvep rec 1 1 1 2 left {0} 2 4,4, 40,10, 8,9,10,11,12,13,14,15, 60 60 100 0.5 0.2 0 0";

    [Fact]
    public void MainOpensTheBluetoothServerAndLoadsBlank()
    {
        Play.Start("main");
        Play.Frames(1);

        Assert.Contains("init bluetooth spp server result: True", Play.Output);
        Assert.Equal("Blank", Engine.CurrentScene);
    }

    [Fact]
    [CommaDecimals]
    public void BlankReadsEverySixtyFramesAndSendsEachTestToItsSceneWithItsParameters()
    {
        Play.Start("Blank");
        // Blank reads on its first frame and then every 60 frames. After one frame has passed, a
        // message sent now is read 60 frames later: after 59 frames the scene is still Blank, and
        // after 60 it is level01.
        Play.Frames(1);
        Play.Send(string.Format(Mfssvep, "false"));
        Play.Frames(59);
        Assert.Equal("Blank", Engine.CurrentScene);
        Play.Frames(1);
        Assert.Equal("level01", Engine.CurrentScene);
        Assert.Equal(2, Main.mfssvepParam.RepeatCount);
        // "40,10," decodes to two angles because the decoder drops the token after the last comma.
        Assert.Equal(new[] { 40, 10 }, Main.mfssvepParam.ringAngle);
        Assert.Equal(15f, Main.mfssvepParam.freqPerRingPerSector[7]);
        // The dotted "0.2" must parse as 0.2 under the comma culture.
        Assert.Equal(0.2f, Main.leftEyeYPosOffset);

        Play.Start("Blank");
        // Sent right after Start, the message is caught by Blank's first-frame read.
        Play.Send("start_stimuli contrast_sensitivity_gabor rec 1 1 1 1 right true 0 0 0.5 0.2 1.0 90");
        Play.Frames(1);
        Assert.Equal("gabor-canvas", Engine.CurrentScene);
        Assert.Equal(90f, Main.contrastGaborParam.orientation);
        Assert.Equal("right", Main.stimuliDirection);

        Play.Start("Blank");
        Play.Send("start_stimuli mfssvep_validate right false 0 0 1 2");
        Play.Frames(1);
        Assert.Equal("android-mfssvep-validate", Engine.CurrentScene);
        Assert.Equal(2f, Main.mfssvepValidateParam.RightEyeYPosOffset);

        Play.Start("Blank");
        Play.Send("start_stimuli phone_dial left true 3 4 0 0");
        Play.Frames(1);
        Assert.Equal("android_phonedial_80px_scaledToTablet", Engine.CurrentScene);
        Assert.True(Main.phoneDialParam.IsCalibrateInterpupilDistance);
        Assert.Equal(3f, Main.phoneDialParam.LeftEyeXPosOffset);

        Play.Start("Blank");
        // An unknown test name is ignored; even after two more reads Blank stays.
        Play.Send("start_stimuli no_such_test left false 0 0 0 0");
        Play.Frames(121);
        Assert.Equal("Blank", Engine.CurrentScene);
    }

    [Fact]
    public void MfssvepTestFlickersWedgesAndPatchByTheirPatternsEachEpochThenStopsAndBlankMovesToTheSavedEye()
    {
        Play.Start("Blank");
        Play.Send(string.Format(Mfssvep, "false"));
        Play.Frames(1);
        Play.Frames(1);
        Wedge tenHz = Play.All<Wedge>("pie").Single(w => w.Frequency == 10);
        SpriteRenderer patch = Play.Find<SpriteRenderer>("photosensor_patch");
        // The loop samples from the third frame, so one seed character stands for the unsampled
        // second frame in each string.
        StringBuilder wedgeFrames = new StringBuilder("B");
        StringBuilder patchFrames = new StringBuilder("-");
        while (Engine.CurrentScene == "level01" && wedgeFrames.Length < 1000)
        {
            Play.Frames(1);
            wedgeFrames.Append(tenHz.Image.color.Equals(Color.white) ? 'W' : 'B');
            patchFrames.Append(patch.sprite != null ? 'S' : '-');
        }

        string wedgeEpoch = string.Concat(new PatternArray().getPatternArrayYuTe(10, 1, 60, false).Select(v => v > 0 ? 'W' : 'B'));
        string patchEpoch = string.Concat(new PatternArray().getPatternArray(30, 1, 60).Select(v => v == 1 ? 'S' : '-'));
        // At least 61 dark frames, one 10 Hz epoch, at least 61 dark, a second epoch for the
        // repeat count of 2, then dark to the end; the patch follows the 30 Hz on-frame pattern in
        // step.
        Assert.Matches("^B{61,}" + wedgeEpoch + "B{61,}" + wedgeEpoch + "B+$", wedgeFrames.ToString());
        Assert.Matches("^-{61,}" + patchEpoch + "-{61,}" + patchEpoch + "-+$", patchFrames.ToString());
        Assert.Matches("start_stimuli_response true(.|\n)*to STATE: STIMULI(.|\n)*to STATE: STIMULI(.|\n)*stop_stimuli_response true", Play.Output);
        Assert.Equal("Blank", Engine.CurrentScene);

        Play.Frames(1);
        // Back in Blank, the listener sits at the saved left-eye offsets: 0.5 - 6.65 in x and 0.2
        // in y.
        Assert.Equal(new Vector3(0.5f - 6.65f, 0.2f, 0).ToString(), Play.Find<Transform>("AndroidBluetoothSppListener").position.ToString());
    }

    [Fact]
    public void MfssvepCalibrationHoldsTheFirstPatternFrame()
    {
        Play.Start("Blank");
        Play.Send(string.Format(Mfssvep, "true"));
        Play.Frames(600);

        Assert.Equal("level01", Engine.CurrentScene);
        // Calibration holds the first pattern frame, which is white for every wedge, and never
        // enters a state.
        Assert.All(Play.All<Wedge>("pie"), w => Assert.Equal(Color.white, w.Image.color));
        Assert.DoesNotContain("to STATE", Play.Output);
    }

    [Theory]
    [InlineData("start_stimuli mfssvep rec 1 1 1 2 left false 2 4,4, 40,10, 8,9,10,11,12,13,14,15, 60 60 100 0 0 0 0", "Canvas")]
    [InlineData("start_stimuli contrast_sensitivity_gabor rec 1 1 1 1 left false 0 0 0 0 1.0 90", "gabor_patch")]
    [InlineData("start_stimuli mfssvep_validate left false 0 0 0 0", "Canvas")]
    [InlineData("start_stimuli phone_dial left false 0 0 0 0", "Canvas")]
    [CommaDecimals]
    public void EyePositionMessagesMoveTheStimulusAndStopReturnsToBlank(string start, string stimulus)
    {
        Play.Start("Blank");
        Play.Send(start);
        Play.Frames(2);
        // A left-eye message with only one value is consumed without effect, leaving no message
        // waiting.
        Play.Send("visual_stimuli_left_eye_pos 1");
        Play.Frames(1);
        Assert.False(Scenes.Phone.HasData());

        Play.Send("visual_stimuli_left_eye_pos 1 2");
        Play.Frames(1);
        // Left-eye offsets are shifted by -6.65 in x and right-eye offsets by +6.65, so 1, 2
        // becomes (-5.65, 2) and -1, 0.5 becomes (5.65, 0.5).
        Assert.Equal(new Vector3(1 - 6.65f, 2, 0).ToString(), Play.Find<Transform>(stimulus).position.ToString());
        Play.Send("visual_stimuli_right_eye_pos -1 0.5");
        Play.Frames(1);
        Assert.Equal(new Vector3(-1 + 6.65f, 0.5f, 0).ToString(), Play.Find<Transform>(stimulus).position.ToString());

        Play.Send("stop_stimuli");
        Play.Frames(2);
        Assert.Contains("stop_stimuli_response true", Play.Output);
        Assert.Equal("Blank", Engine.CurrentScene);
        Assert.False(Scenes.Phone.HasData());
        // Nothing printed after the stop response may mention an exception.
        Assert.DoesNotContain("Exception", Play.Output.Split("stop_stimuli_response true")[1]);
    }
}
