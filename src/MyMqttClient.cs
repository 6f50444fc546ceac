/*
 * Wraps one M2Mqtt client bound to a broker IP address. The constructor builds the client and its
 * ID, and Subscribe and Publish go through the session that Connect opens and Disconnect ends.
 */
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Net;
using UnityEngine;

public class MyMqttClient {	
	private MqttClient client;
	
	public MyMqttClient(string mqttBrokerIp) {
		this.MqttBrokerIPAddress = mqttBrokerIp;
		// IPAddress.Parse accepts only a literal IP address, so a host name throws a
		// FormatException.
		client = new MqttClient(IPAddress.Parse(MqttBrokerIPAddress));
        this.ClientId = "Unity-mfssvep-" + DateTimeUtil.CurrentTimeMicros;
	}

    static void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
    {
    }

    public void Connect()
    {
		MonoBehaviour.print ("Connecting to MQTT Broker=" + MqttBrokerIPAddress + ", " + "clientID=" + ClientId);
		client.Connect(ClientId);
	}

    public void Disconnect()
    {
		client.Disconnect();
	}
	
	public void Subscribe(string topic)
    {
		client.Subscribe(new string[] { topic }, new byte[] { MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE });
	}
	
	public void Publish(string topic, string msg)
    {
		// The text is sent as UTF-8 at QoS 0, with the retain flag off.
		client.Publish(topic, Encoding.UTF8.GetBytes(msg), MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);
	}
   
    public string MqttBrokerIPAddress { get; set; }
    public string ClientId { get; set; }
}
