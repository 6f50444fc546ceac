/*
 * Sends each event's numeric code to whichever sinks are enabled: an LSL marker outlet, an MQTT
 * topic and a log file, then prints a log line. Each Init method creates its sink and sets that
 * sink's flag. Write and Close act only on sinks whose flag is set, so the Init methods can be
 * called in any combination before Write.
 */
using System;
using UnityEngine;

public class EventWriter
{
    private const string MQTT_PUBLISH_TOPIC = "/unity-mfssvep/markers";
    private const string MQTT_BROKER_IP_ADDRESS = "192.168.88.246";

    // ---------------- LSL Outlet related variables ------------

    private LSL.liblsl.StreamOutlet outlet;
    private string lslStreamName;
    private MyMqttClient mqttClient;
    private FileWriter fileWriter;

    private bool isStreamLSL;
    private bool isStreamMqtt;
    private bool isStreamFile;

    /// <summary>
    /// Reused one-element buffer, since the LSL outlet takes an array with one value per channel.
    /// </summary>
    private string[] payload = new string[1];

    public EventWriter()
    {
    }

    public void InitMqtt()
    {
        // An MQTT_BROKER_IP_ADDRESS environment variable, if set, overrides the built-in broker
        // host.
        mqttClient = new MyMqttClient(Environment.GetEnvironmentVariable("MQTT_BROKER_IP_ADDRESS") ?? MQTT_BROKER_IP_ADDRESS);
        mqttClient.Connect();
        this.isStreamMqtt = true;
    }

    public void InitLsl(string streamName)
    {
        // A one-channel string stream with nominal rate 0, meaning irregular, so a sample is
        // pushed only when an event occurs.
        LSL.liblsl.StreamInfo info = new LSL.liblsl.StreamInfo(streamName, "Markers", 1, 0D, LSL.liblsl.channel_format_t.cf_string, "sddsfsdf");
        outlet = new LSL.liblsl.StreamOutlet(info);
        this.isStreamLSL = true;
    }

    public void InitFile(string outputFilePath)
    {
        fileWriter = new FileWriter();
        fileWriter.Init(outputFilePath);
        this.isStreamFile = true;
    }

    public void Write(Event myEvent)
    {
        int eventCode = EventHelper.GetEventCode(myEvent);
        DateTime t = DateTime.Now;
        // The file timestamp uses local time and appends the milliseconds, three digits, after a
        // colon, because DateTime's default format omits them.
        string timeString = t + ":" + t.Millisecond.ToString("D3");

        string logMsg = "Event=" + myEvent + ", Event code=" + eventCode;

        if (this.isStreamLSL)
        {
            this.payload[0] = eventCode.ToString();
            this.outlet.push_sample(this.payload);
        }

        if(this.isStreamMqtt)
        {
            // The MQTT payload is the DateTimeUtil.CurrentTimeMicrosNTP value and the event code,
            // separated by a comma.
            mqttClient.Publish(MQTT_PUBLISH_TOPIC, DateTimeUtil.CurrentTimeMicrosNTP + "," + eventCode);
        }

        if (this.isStreamFile)
        {
            // The file line is the local timestamp, then the event name and code.
            fileWriter.Write(timeString + "," + logMsg);
        }

        Logger.Print(logMsg);
    }
    
    public void Close()
    {
        if (this.isStreamFile)
        {
            fileWriter.Close();
        }

        if (this.isStreamMqtt)
        {
            mqttClient.Disconnect();
        }

        if (this.isStreamLSL)
        {
        }
    }
}
