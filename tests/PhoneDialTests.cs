/*
 * Runs the phone-dial, LSL test and FPS scenes through Play and checks what each prints, writes or
 * shows frame by frame. It also runs the event writer against an MQTT broker hosted in process on
 * loopback. The test checks that a marker is published with a clock shifted by the NTP offset and
 * is written to a marker file. The NTP offset is static and is reset after use, because later
 * tests share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using UnityEngine;
using Xunit;

public class PhoneDialTests
{
    [Fact]
    public void PhoneDialWritesTheDigitsSequencesFlickersThemEachEpochAndMarksEachEpochStart()
    {
        Play.Start("Blank");
        Play.Send("start_stimuli phone_dial left false 0 0 0 0");
        Play.Frames(1);
        // This digit flickers at 7 Hz; the epoch pattern below is built from 7 Hz to match it.
        Renderer sevenHz = Play.Find<Renderer>("digit_1_2deg");
        StringBuilder frames = new StringBuilder();
        for (int i = 0; i < 1100; i++)
        {
            Play.Frames(1);
            frames.Append(sevenHz.enabled ? 'E' : '-');
        }

        float[] frequencies = { 7, 8, 9, 10, 11, 12, 13, 14, 15 };
        // sequences.csv is read from the fresh working folder Play.Start made; each of the nine
        // frequencies is expected as a "fHz:" line followed by its 5-second, 60 fps sine pattern
        // joined by commas.
        Assert.Equal(frequencies.SelectMany(f => new[] { f + "Hz:", string.Join(",", PatternArrayGenerator.GetPatternArraySineWave(f, 5, 60.0, false)) }),
                     File.ReadAllLines("sequences.csv"));
        string epoch = string.Concat(PatternArrayGenerator.GetPatternArraySineWave(7, 5, 60.0, false).Select(v => v > 0 ? 'E' : '-'));
        // The digit is held on for 120 frames, then each 300-frame epoch follows its pattern, on
        // where the value is positive; three epochs take 900 frames, within the 1100 recorded.
        Assert.Matches("^E{120}(" + epoch + "){3}", frames.ToString());
        // One onset marker per epoch, carrying event code 1.
        Assert.Equal(new[] { "1", "1", "1" }, Regex.Matches(Play.Output, "LSL vep-phonedial-marker: (.*)").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void LslTestSceneSendsAnEightValueSampleEverySixtyFrames()
    {
        Play.Start("LSLTest");
        Play.Frames(121);

        string[] samples = Regex.Matches(Play.Output, "LSL UnityStream: (.*)").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(3, samples.Length);
        // Each sample must be eight integers, each from -100 to 99.
        Assert.All(samples, sample => Assert.All(sample.Split(','), v => Assert.InRange(int.Parse(v), -100, 99)));
        Assert.All(samples, sample => Assert.Equal(8, sample.Split(',').Length));
    }

    [Fact]
    public void FpsDisplayShowsTheFrameTimeAndRate()
    {
        Play.Start("FPSDisplay");
        Play.Frames(3);

        Assert.Matches(@"screen: \d+\.\d ms \(\d+ fps\)", Play.Output);
    }

    [Fact]
    public async Task EventWriterPublishesNtpTimedMarkersToTheBrokerAndWritesThemToTheFile()
    {
        // Points the event writer at the loopback broker that is started below.
        Environment.SetEnvironmentVariable("MQTT_BROKER_IP_ADDRESS", "127.0.0.1");
        List<string> received = new List<string>();
        MqttServerOptions options = new MqttServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(1883).Build();
        using MqttServer broker = new MqttServerFactory().CreateMqttServer(options);
        // The broker calls this on its own threads, so the list is locked while it is filled.
        broker.InterceptingPublishAsync += e =>
        {
            lock (received)
            {
                received.Add(e.ApplicationMessage.Topic + " " + e.ApplicationMessage.ConvertPayloadToString());
            }
            return Task.CompletedTask;
        };
        await broker.StartAsync();

        // An offset of -2500 ms puts server time 2.5 s ahead of the local clock, so the marker's
        // timestamp should be about local micros plus 2,500,000.
        DateTimeUtil.NtpOffset = -2500;
        long before = DateTimeUtil.CurrentTimeMicros;
        EventWriter writer = new EventWriter();
        writer.InitMqtt();
        string file = Path.Combine(Path.GetTempPath(), "markers-" + Guid.NewGuid().ToString("N") + ".csv");
        writer.InitFile(file);
        writer.Write(Event.PROTOCOL_2_FLASH_1);
        writer.Close();
        long after = DateTimeUtil.CurrentTimeMicros;
        DateTimeUtil.NtpOffset = 0;
        // Waits at most 50 × 100 ms = 5 s for the broker to see the publish.
        for (int i = 0; i < 50 && received.Count == 0; i++)
        {
            Thread.Sleep(100);
        }
        await broker.StopAsync();

        string[] marker = Assert.Single(received).Split(' ', ',');
        Assert.Equal("/unity-mfssvep/markers", marker[0]);
        // The window before+2,000,000 to after+3,000,000 allows 0.5 s either side of the expected
        // 2.5 s shift.
        Assert.InRange(long.Parse(marker[1]), before + 2000000, after + 3000000);
        Assert.Equal("13", marker[2]);
        Assert.EndsWith(",Event=PROTOCOL_2_FLASH_1, Event code=13", Assert.Single(File.ReadAllLines(file)));
    }
}
