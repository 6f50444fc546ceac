using System;
using UnityEngine;
using System.Net;
using System.Net.Sockets;

public class NtpClient : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Sends one NTP client request and returns the server's transmit time in UTC. Blocks the
    /// caller for up to the receive timeout.
    /// </summary>
    public DateTime GetNetworkTimeUTC()
    {
        // NTP message size - 16 bytes of the digest (RFC 2030)
        byte[] ntpData = new byte[48];

        //Setting the Leap Indicator, Version Number and Mode values
        ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

        // Uses the first resolved address of the NTP_SERVER setting; DNS failure throws.
        IPAddress[] addresses = Dns.GetHostEntry(Environment.GetEnvironmentVariable("NTP_SERVER") ?? "time.windows.com").AddressList;

        //The UDP port number assigned to NTP is 123
        IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

        //NTP uses UDP
        // Disposed when the method is left, also when Receive throws.
        using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        // Connecting the UDP socket fixes its peer so that Send and Receive need no endpoint.
        socket.Connect(ipEndPoint);

        //Stops code hang if NTP is blocked
        socket.ReceiveTimeout = 3000;

        socket.Send(ntpData);
        // Throws a SocketException if no reply arrives within the timeout.
        socket.Receive(ntpData);
        socket.Close();

        //Offset to get to the "Transmit Timestamp" field (time at which the reply 
        //departed the server for the client, in 64-bit timestamp format."
        const byte serverReplyTime = 40;

        //Get the seconds part
        ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

        //Get the seconds fraction
        ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

        //Convert From big-endian to little-endian
        intPart = SwapEndianness(intPart);
        // NTP fields are big-endian; this conversion assumes a little-endian host.
        fractPart = SwapEndianness(fractPart);

        //RFC 1305 Defines NTP timestamp Seconds as relative to 1/1/1900 (Gives us 136 years vs Unix Epoch)
        ulong milliseconds = (intPart * 1000ul + (fractPart * 1000ul) / 0x100000000ul);

        MonoBehaviour.print("Milliseconds: " + milliseconds);

        // Era 0 only, counted from 1900.
        DateTime networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

        // hh is a 12-hour clock without AM/PM, so times in the morning and afternoon print alike.
        MonoBehaviour.print("NTP Time: " + networkDateTime.ToUniversalTime().ToString("yyyyMMdd-hh:mm:ss_fff"));

        return networkDateTime;
    }

    public double GetNetworkTimeOffset()
    {
        DateTime networkTime = GetNetworkTimeUTC();
        MonoBehaviour.print("Curr Time: " + DateTime.UtcNow.ToString("yyyyMMdd-hh:mm:ss_fff"));

        // Positive when the local clock is ahead; network delay is not subtracted.
        TimeSpan offset = DateTime.UtcNow - networkTime;
        MonoBehaviour.print("offset: " + offset.TotalMilliseconds);

        return offset.TotalMilliseconds;
    }

    /// <summary>
    /// Reverses the byte order of the low 32 bits, e.g. 0x11223344 becomes 0x44332211.
    /// </summary>
    static uint SwapEndianness(ulong x)
    {
        return (uint)(((x & 0x000000ff) << 24) +
                       ((x & 0x0000ff00) << 8) +
                       ((x & 0x00ff0000) >> 8) +
                       ((x & 0xff000000) >> 24));
    }
}
