/*
 * Tests the pattern generators, string decoders, shuffle, event codes and shipped sequence reader
 * directly, without stepping a scene. Calls that could loop forever run through Ends, so a hang
 * becomes a failure. Parallel runs are switched off for the whole assembly, since Play, Engine,
 * the culture, the working folder and environment variables are shared by every test class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    /// <summary>Runs the work on another thread and fails, rather than hangs, when it does not end within five seconds.</summary>
    private static T Ends<T>(Func<T> work)
    {
        // The work runs on another task, so a call that never returns still lets Wait time out and
        // the assert report it.
        Task<T> task = Task.Run(work);
        Assert.True(task.Wait(5000), "did not end");
        return task.Result;
    }

    [Fact]
    public void OnFramePatternsMarkOneFrameInEveryFpsOverHzAndNoneAtZeroHz()
    {
        // Both generators take the frequency in Hz, the duration in seconds and the frame rate,
        // and must agree.
        foreach (Func<int, int, int, int[]> make in new Func<int, int, int, int[]>[] { new PatternArray().getPatternArray, PatternArrayGenerator.GetPatternArray })
        {
            // 15 Hz at 60 fps marks one frame in every 60 / 15 = 4, over 2 × 60 = 120 frames.
            Assert.Equal(Enumerable.Range(0, 120).Select(i => i % 4 == 0 ? 1 : 0), make(15, 2, 60));
            Assert.Equal(new int[60], make(0, 1, 60));
            // 90 Hz is above the frame rate, so every one of the 60 frames is marked; Ends makes a
            // hang here a failure.
            Assert.Equal(Enumerable.Repeat(1, 60), Ends(() => make(90, 1, 60)));
        }
    }

    [Fact]
    public void SineSignSquareWavesHoldHalfACycleOnThenOffAndAreZeroAtZeroHz()
    {
        // 10 Hz at 60 fps: three frames on, three off; pi as 3.14 keeps the third frame on,
        // single-precision pi turns it off.
        int[] roughPi = { 1, 1, 1, -1, -1, -1, 1, 1, 1 };
        Assert.Equal(roughPi, new PatternArray().getPatternArrayYuTe(10, 1, 60, false).Take(9));
        Assert.Equal(roughPi, PatternArrayGenerator.GetPatternArraySineWave(10, 1, 60.0, false).Take(9));
        Assert.Equal(roughPi, PatternArrayGenerator.GetPatternArraySineWave(10, 2.5, 60, false).Take(9));
        // With the last argument true, the square wave starts with two frames on, then three off.
        Assert.Equal(new[] { 1, 1, -1, -1, -1, 1 }, new PatternArray().getPatternArrayYuTe(10, 1, 60, true).Take(6));

        // The length is duration times frame rate, and the double overload accepts fractional
        // durations: 2.5 s × 60 = 150.
        Assert.Equal(120, new PatternArray().getPatternArrayYuTe(10, 2, 60, false).Length);
        Assert.Equal(120, PatternArrayGenerator.GetPatternArraySineWave(10, 2, 60.0, false).Length);
        Assert.Equal(150, PatternArrayGenerator.GetPatternArraySineWave(10, 2.5, 60, false).Length);

        Assert.Equal(new int[60], new PatternArray().getPatternArrayYuTe(0, 1, 60, false));
        Assert.Equal(new int[60], PatternArrayGenerator.GetPatternArraySineWave(0, 1, 60.0, false));
        Assert.Equal(new int[90], PatternArrayGenerator.GetPatternArraySineWave(0, 1.5, 60, false));
    }

    [Fact]
    [CommaDecimals]
    public void ArrayDecodersDropTheTokenAfterTheLastComma()
    {
        // Spaces after commas are tolerated, and the empty token after the trailing comma is
        // dropped.
        Assert.Equal(new[] { 4, 8 }, StringHelper.decodeArrayToInt("4, 8,"));
        // Without a trailing comma, the last value is dropped, so a single value decodes to an
        // empty array.
        Assert.Equal(new[] { 1 }, StringHelper.decodeArrayToInt("1,2"));
        Assert.Empty(StringHelper.decodeArrayToInt("7"));
        // The float decoder reads the dot as the decimal mark even under the comma culture.
        Assert.Equal(new[] { 8f, 9.5f }, StringHelper.decodeArrayToFloat("8,9.5,"));
    }

    [Fact]
    public void TwoDimensionalDecoderFillsRowsInOrderAndThrowsWhenValuesRunShort()
    {
        // Row lengths 2 and 1 take the values in order; here the last value, 3.5, is kept despite
        // there being no trailing comma.
        float[][] rows = StringHelper.decodeTwoDimensionalArray(new[] { 2, 1 }, "1,2,3.5");
        Assert.Equal(new[] { 1f, 2f }, rows[0]);
        Assert.Equal(new[] { 3.5f }, rows[1]);
        // Two rows of two need four values, so three values throw.
        Assert.Throws<IndexOutOfRangeException>(() => StringHelper.decodeTwoDimensionalArray(new[] { 2, 2 }, "1,2,3"));
    }

    [Fact]
    public void ShuffleKeepsEveryItemOfALongList()
    {
        List<int> list = Enumerable.Range(0, 300).ToList();
        // Shuffle runs under Ends so a hang fails; sorting afterwards must give back 0 to 299
        // exactly, with nothing lost or repeated.
        Ends(() => { list.Shuffle(); return list; });

        Assert.Equal(Enumerable.Range(0, 300), list.Order());
    }

    [Fact]
    public void EventCodeIsTheDescriptionNotTheEnumValue()
    {
        Assert.Equal(13, EventHelper.GetEventCode(Event.PROTOCOL_2_FLASH_1));
        Assert.Equal(1, EventHelper.GetEventCode(Event.VS_PHONEDIAL_ONSET));
    }

    [Fact]
    public void SequenceReaderFindsShippedSequencesByFrequency()
    {
        List<Dictionary<string, object>> data = GarrinixSequenceReader.ParseFrameSequence("unityvs_seq_90hz_shortest_len");

        // 10 Hz has a nine-frame sequence of five on frames; a frequency missing from the data
        // gives a single zero frame for its sequence and -1 for its length.
        Assert.Equal(new[] { 1, 1, 1, 1, 1, 0, 0, 0, 0 }, GarrinixSequenceReader.GetFrameSequence(10f, data));
        Assert.Equal(new int[1], GarrinixSequenceReader.GetFrameSequence(12f, data));
        Assert.Equal(45, GarrinixSequenceReader.GetFrameSequenceLength(8f, data));
        Assert.Equal(-1, GarrinixSequenceReader.GetFrameSequenceLength(12f, data));
        // The longest length among those listed is 90; a frequency of 0 is accepted.
        Assert.Equal(90, GarrinixSequenceReader.GetLongestSequenceLength(new[] { 0f, 8f, 9f, 11f, 10f }, data));
    }
}
