/*
 * Checks the contrast-sensitivity gabor test end to end by sending its start message through Play
 * and stepping frames. It then reads which sprite the gabor_patch renderer shows and what the
 * scene prints. A further test covers calibration, which holds one sprite instead of running the
 * steps. The gabor-calibration scene is checked by sending key messages and reading the resulting
 * gabor and photosensor transforms and the text printed to the screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GaborTests
{
    /// <summary>
    /// {0} takes the calibration flag and {1} the cycles-per-degree value; the tests fill them with
    /// "false" or "true" and "1.0" or "2.0".
    /// </summary>
    private const string Gabor = "start_stimuli contrast_sensitivity_gabor rec 1 1 1 1 left {0} 0 0 0 0 {1} 90";

    /// <summary>
    /// Lighter[i] and Darker[i] are the two grey levels of contrast step i; both start at 128, and
    /// step 9 is the pair 250 and 5 that calibration is expected to hold.
    /// </summary>
    private static readonly int[] Lighter = { 128, 128, 129, 130, 133, 138, 148, 168, 209, 250 };
    private static readonly int[] Darker = { 128, 127, 126, 125, 122, 117, 107, 87, 46, 5 };

    /// <summary>
    /// Builds the expected sprite name from the cpd folder, the per-pixel value and two grey
    /// levels, each repeated three times; the tests pair 1.0 cpd with 0.09 and 2.0 cpd with 0.18.
    /// </summary>
    private static string Sprite(string cpd, string perPixel, int a, int b)
    {
        return "gabor-gaussian/" + cpd + "/gabor-gaussian-90.00-385-100.00-" + perPixel + "-0.00-128-128-128-" + a + "-" + a + "-" + a + "-" + b + "-" + b + "-" + b;
    }

    [Fact]
    [CommaDecimals]
    public void ContrastTestShowsEachStepsSpriteAndItsReverseOnlyWhileStimulatingThenStops()
    {
        Play.Start("Blank");
        Play.Send(string.Format(Gabor, "false", "1.0"));
        Play.Frames(1);
        SpriteRenderer patch = Play.Find<SpriteRenderer>("gabor_patch");
        List<string> drawn = new List<string>();
        // The 2000-frame cap turns a scene that never leaves gabor-canvas into a failed assert
        // instead of a hang; null records frames with no sprite.
        while (Engine.CurrentScene == "gabor-canvas" && drawn.Count < 2000)
        {
            Play.Frames(1);
            drawn.Add(patch.sprite == null ? null : patch.sprite.name);
        }

        // Each step shows its pair and then the reverse; Distinct keeps first appearances, so the
        // order checked is step 0 light/dark, step 0 dark/light, step 1 light/dark and so on, and
        // the dotted "0.09" must stay dotted under the comma culture.
        IEnumerable<string> expected = Enumerable.Range(0, 10).SelectMany(step => new[] { Sprite("cpd_1_0", "0.09", Lighter[step], Darker[step]), Sprite("cpd_1_0", "0.09", Darker[step], Lighter[step]) });
        Assert.Equal(expected.Distinct(), drawn.Where(name => name != null).Distinct());
        Assert.Equal(10 * 10, drawn.Count(name => name != null));
        // One switch to the stimuli state per contrast step, ten in all, and the stop response
        // must be printed before the first "Stimuli ended!".
        Assert.Equal(10, Play.Output.Split("Switch to Stimuli State!").Length - 1);
        Assert.EndsWith("stop_stimuli_response true", Play.Output.Split("Stimuli ended!")[0].TrimEnd());
        Assert.Equal("Blank", Engine.CurrentScene);
    }

    [Fact]
    public void ContrastCalibrationHoldsTheChosenCpdsHighestContrastSprite()
    {
        Play.Start("Blank");
        Play.Send(string.Format(Gabor, "true", "2.0"));
        Play.Frames(300);

        // Calibration at 2.0 cpd holds the step 9 pair, the highest contrast, and never switches
        // to the stimuli state.
        Assert.Equal(Sprite("cpd_2_0", "0.18", 250, 5), Play.Find<SpriteRenderer>("gabor_patch").sprite.name);
        Assert.DoesNotContain("Switch to Stimuli State!", Play.Output);
        Assert.Equal("gabor-canvas", Engine.CurrentScene);
    }

    private static Transform Press(string transform, string keys)
    {
        Play.Send("key " + keys);
        Play.Frames(1);
        return Play.Find<Transform>(transform);
    }

    [Fact]
    public void GaborCalibrationMovesWithArrowsScalesWithShiftIgnoresControlAndLoadsGabor()
    {
        Play.Start("gabor-calibration");
        Play.Frames(1);

        // A single UpArrow moves 0.05, so the two LeftArrow keys sent in one message are expected
        // to move x by that same single step.
        Assert.Equal(-0.05f, Press("gabor_patch", "LeftArrow LeftArrow").position.x, 4);
        Assert.Equal(0.05f, Press("gabor_patch", "UpArrow").position.y, 4);
        Assert.Equal(1.05f, Press("gabor_patch", "LeftShift RightArrow").localScale.x, 4);
        Assert.Equal(0.95f, Press("gabor_patch", "LeftShift DownArrow").localScale.y, 4);
        // Control sends the arrows away from the gabor patch, so neither its position nor its
        // scale may change; the vectors are compared through their printed form.
        Transform unmoved = Press("gabor_patch", "LeftControl LeftArrow DownArrow");
        Assert.Equal(new Vector3(-0.05f, 0.05f, 0).ToString(), unmoved.position.ToString());
        Assert.Equal(new Vector3(1.05f, 0.95f, 1).ToString(), unmoved.localScale.ToString());
        Assert.Contains("screen: Pos: x: -0.05, y: 0.05 \nScale: x: 1.05, y: 0.95", Play.Output);

        // F12 and joystick button 14 each leave calibration for the gabor scene; the scene is
        // restarted so the second key is also pressed from calibration.
        Press("gabor_patch", "F12");
        Assert.Equal("gabor", Engine.CurrentScene);
        Play.Start("gabor-calibration");
        Press("gabor_patch", "Joystick1Button14");
        Assert.Equal("gabor", Engine.CurrentScene);
    }

    [Fact]
    public void PhotosensorCalibrationMovesOneWayWithControlAndScalesEveryAxisWithControlShift()
    {
        Play.Start("gabor-calibration");
        Play.Frames(1);

        // Left and right together under Control end at -0.02, one step one way only, rather than
        // cancelling out.
        Transform patch = Press("photosensor_patch", "LeftControl LeftArrow RightArrow");
        Assert.Equal(new Vector3(-0.02f, 0, 0).ToString(), patch.position.ToString());
        Press("photosensor_patch", "LeftControl LeftShift RightArrow UpArrow");
        Assert.Equal(new Vector3(1.05f, 1.05f, 1).ToString(), patch.localScale.ToString());
        // Without Control, Shift and plain arrows act on the gabor patch, so the photosensor must
        // keep its earlier position and scale.
        Press("photosensor_patch", "LeftShift UpArrow");
        Press("photosensor_patch", "UpArrow");
        Assert.Equal(new Vector3(-0.02f, 0, 0).ToString(), patch.position.ToString());
        Assert.Equal(new Vector3(1.05f, 1.05f, 1).ToString(), patch.localScale.ToString());
        Assert.Contains("PS: x:-0.02\ny:0.00\nScale: x: 1.05\ny: 1.05", Play.Output);
    }
}
