/*
 * Runs the mfssvep validation session with its periods shortened, stepping frames until it returns
 * to Blank. It checks the countdown, the trials and the event codes written for each trial.
 * Markers rebuilds the expected codes from each trial's log line. Another test checks that wedges
 * receive the shipped shortest-length sequences. The last test stands up a one-shot NTP server on
 * loopback that answers 5 s ahead, to check the sign and size of the offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ValidateTests
{
    /// <summary>Loads the validation scene from the phone and shortens its periods before its first frame.</summary>
    private static PieGraphMfssvepValidate Session()
    {
        // Sends the session's NTP query to the loopback address.
        Environment.SetEnvironmentVariable("NTP_SERVER", "127.0.0.1");
        Play.Start("Blank");
        Play.Send("start_stimuli mfssvep_validate left false 0 0 0 0");
        Play.Frames(1);
        PieGraphMfssvepValidate pie = Play.Find<PieGraphMfssvepValidate>("pie");
        pie.TOTAL_COUNTDOWN_SEC = 1;
        pie.IDLE_DURATION_SEC = 0.1f;
        pie.STIMULI_DURATION_SEC = 0.2f;
        pie.PROTOCOL_2_CENTER_SHOW_SEC = 0.03f;
        pie.PROTOCOL_2_CENTER_SHOW_DURATION_SEC = 0.03f;
        pie.PERIPHERAL_TEST_START_SEC = 0.05f;
        pie.PERIPHERAL_TEST_DURATION_SEC = 0.05f;
        return pie;
    }

    private static IEnumerable<int> Markers(string trial)
    {
        Match m = Regex.Match(trial, @"Protocol=PROTOCOL_(\d)(P?),TargetPattern=PATTERN_(\d)");
        // Protocol N gives a base of 10 × (N - 1). For example, PROTOCOL_2P with PATTERN_3 yields
        // 10, 13, 14, 13, 15, 16.
        int protocol = 10 * (int.Parse(m.Groups[1].Value) - 1);
        yield return protocol;
        if (protocol == 10)
        {
            yield return 13;
            yield return 14;
        }
        // The target pattern code is the base plus the pattern number; a P suffix adds base+5 and
        // base+6.
        yield return protocol + int.Parse(m.Groups[3].Value);
        if (m.Groups[2].Value == "P")
        {
            yield return protocol + 5;
            yield return protocol + 6;
        }
    }

    [Fact]
    public void SessionRunsItsShuffledTrialsWritingEachTrialsMarkersThenEndsAndStops()
    {
        Session();
        Text log = Play.Find<Text>("Text");
        Play.Frames(2);
        Play.Send("key UpArrow");
        Play.Frames(1);
        // One UpArrow scales the canvas by 1.01.
        Assert.Equal(1.01f, Play.Find<Transform>("Canvas").localScale.x, 4);
        HashSet<int> trialsWithStimulus = new HashSet<int>();
        for (int i = 0; i < 10000 && Engine.CurrentScene != "Blank"; i++)
        {
            Play.Frames(1);
            if (Play.All<Wedge>("pie").Any(w => w.Image.color.Equals(Color.white)))
            {
                // The number of "Current trial=" lines logged so far is the number of the trial
                // now showing a white wedge.
                trialsWithStimulus.Add(Regex.Matches(log.text, "Current trial=").Count);
            }
        }

        // A countdown of 1 s prints 1, then 0, then an empty line.
        Assert.Contains("screen: 1\nscreen: 0\nscreen: \n", Play.Output);
        string[] trials = Regex.Matches(log.text, "Current trial=(.*)").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(18, trials.Length);
        Assert.Equal(Enumerable.Range(1, 18), trialsWithStimulus.Order());
        Assert.Matches("SESSION END!(.|\n)*screen: End of Session!(.|\n)*stop_stimuli_response true", Play.Output);
        string[] events = File.ReadAllLines(Directory.GetFiles(Directory.GetCurrentDirectory(), "event-*.csv").Single());
        // The single event file in the fresh working folder must hold, in order, the codes Markers
        // gives for each logged trial.
        Assert.Equal(trials.SelectMany(Markers), events.Select(line => int.Parse(line.Split("Event code=")[1])));
    }

    [Fact]
    public void ShortestLengthGivesTheWedgesTheShippedSequencesOfTheirFrequencies()
    {
        // Skips the header and maps column 0, the frequency, to column 2 read as one digit per
        // frame.
        Dictionary<float, int[]> shipped = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "unityvs_seq_90hz_shortest_len.csv")).Skip(1)
            .Select(line => line.Split(',')).ToDictionary(row => float.Parse(row[0]), row => row[2].Select(c => c - '0').ToArray());
        Session().STIMULI_CHIP_SEQUENCE_ALGORITHM = "ShortestLength";
        Play.Frames(100);

        List<Wedge> wedges = Play.All<Wedge>("pie").ToList();
        Assert.Equal(32, wedges.Count);
        Assert.Equal(4, wedges.Count(w => w.Frequency > 0));
        // Of the 32 wedges, exactly 4 flicker; each gets the shipped sequence for its frequency,
        // and the others get a single zero frame.
        Assert.All(wedges, w => Assert.Equal(w.Frequency > 0 ? shipped[w.Frequency] : new int[1], w.PatternArray));
    }

    [Fact]
    public void NtpOffsetIsTheLocalClockLessTheServersTime()
    {
        Environment.SetEnvironmentVariable("NTP_SERVER", "127.0.0.1");
        using UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123));
        Task reply = Task.Run(() =>
        {
            IPEndPoint client = null;
            byte[] request = server.Receive(ref client);
            // Seconds since 1900, the NTP epoch, with the time taken 5 s ahead of now.
            double seconds = (DateTime.UtcNow.AddSeconds(5) - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            byte[] answer = new byte[48];
            // First byte: leap indicator 0, version 3, mode 4 (server).
            answer[0] = 0x1C;
            // The transmit timestamp sits at bytes 40 to 47: whole seconds, then the fraction
            // scaled by 2^32, both big-endian; the uint-to-int cast keeps the 32-bit pattern.
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)(uint)seconds)).CopyTo(answer, 40);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)(uint)((seconds % 1) * 4294967296.0))).CopyTo(answer, 44);
            server.Send(answer, answer.Length, client);
        });

        double offset = new NtpClient().GetNetworkTimeOffset();
        reply.Wait();
        // The local clock less a server 5 s ahead gives about -5000 ms, with 500 ms allowed for
        // timing.
        Assert.InRange(offset, -5500, -4500);
    }
}
