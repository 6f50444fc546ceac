// Stand-in for the M2Mqtt client (uPLibrary.Networking.M2Mqtt), which no package registry serves:
// the called members, handing the work on to the MQTTnet package. The broker is on port 1883.
using System;
using System.Net;
using MQTTnet;
using MQTTnet.Protocol;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttClient
    {
        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        private readonly IPAddress brokerIpAddress;

        public MqttClient(IPAddress brokerIpAddress)
        {
            this.brokerIpAddress = brokerIpAddress;
        }

        public byte Connect(string clientId)
        {
            MqttClientOptions options = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerIpAddress.ToString(), 1883)
                .WithClientId(clientId)
                .Build();
            return (byte)client.ConnectAsync(options).GetAwaiter().GetResult().ResultCode;
        }

        public void Disconnect()
        {
            client.DisconnectAsync().GetAwaiter().GetResult();
        }

        public void Subscribe(string[] topics, byte[] qosLevels)
        {
            MqttClientSubscribeOptionsBuilder options = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
            {
                options.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            }
            client.SubscribeAsync(options.Build()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns nothing, unlike M2Mqtt's Publish, which returns the message id.
        /// </summary>
        public void Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            MqttApplicationMessage applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qosLevel)
                .WithRetainFlag(retain)
                .Build();
            client.PublishAsync(applicationMessage).GetAwaiter().GetResult();
        }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
    }

    /// <summary>
    /// Empty here, unlike M2Mqtt's, which carries Topic and Message; this client also has no
    /// MqttMsgPublishReceived event.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
    }
}
