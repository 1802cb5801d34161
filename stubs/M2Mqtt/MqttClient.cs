// Stand-in for M2Mqtt (uPLibrary.Networking.M2Mqtt), which is not served here: a small MQTT 3.1.1
// client over TCP with only the members, event arguments and constant that the program uses.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Protocol
{
    public static class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
    }
}

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
    }
}

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttClient
    {
        private const ushort KeepAlivePeriod = 60;
        private readonly string brokerHostName;
        private readonly int brokerPort;
        private readonly object sendLock = new object();
        private TcpClient tcpClient;
        private NetworkStream stream;
        private Timer keepAliveTimer;
        private volatile bool disconnecting;
        private int lastMessageId;

        public MqttClient(string brokerHostName, int brokerPort)
        {
            this.brokerHostName = brokerHostName;
            this.brokerPort = brokerPort;
        }

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;
        /// <summary>Raised when the link drops; not raised by Disconnect.</summary>
        public event EventHandler ConnectionClosed;

        public bool IsConnected { get; private set; }

        /// <summary>Sends CONNECT and waits for CONNACK; returns its return code (0 accepted).</summary>
        public byte Connect(string clientId, string username, string password)
        {
            tcpClient = new TcpClient();
            tcpClient.Connect(brokerHostName, brokerPort);
            stream = tcpClient.GetStream();
            disconnecting = false;

            MemoryStream body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            byte flags = 0x02;
            if (!string.IsNullOrEmpty(username)) flags |= 0x80;
            if (!string.IsNullOrEmpty(password)) flags |= 0x40;
            body.WriteByte(flags);
            WriteUShort(body, KeepAlivePeriod);
            WriteString(body, clientId);
            if (!string.IsNullOrEmpty(username)) WriteString(body, username);
            if (!string.IsNullOrEmpty(password)) WriteString(body, password);
            Send(0x10, body.ToArray());

            stream.ReadTimeout = 10000;
            byte header;
            byte[] connAck = ReadPacket(out header);
            stream.ReadTimeout = Timeout.Infinite;
            byte returnCode = (header & 0xF0) == 0x20 && connAck.Length >= 2 ? connAck[1] : (byte)0xFF;
            if (returnCode != 0)
            {
                tcpClient.Close();
                return returnCode;
            }
            IsConnected = true;
            new Thread(ReceiveLoop) { IsBackground = true, Name = "MqttReceive" }.Start();
            keepAliveTimer = new Timer(o => Ping(), null, KeepAlivePeriod * 500, KeepAlivePeriod * 500);
            return returnCode;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort messageId = NextMessageId();
            MemoryStream body = new MemoryStream();
            WriteUShort(body, messageId);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            Send(0x82, body.ToArray());
            return messageId;
        }

        public ushort Unsubscribe(string[] topics)
        {
            ushort messageId = NextMessageId();
            MemoryStream body = new MemoryStream();
            WriteUShort(body, messageId);
            foreach (string topic in topics)
            {
                WriteString(body, topic);
            }
            Send(0xA2, body.ToArray());
            return messageId;
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort messageId = qosLevel > 0 ? NextMessageId() : (ushort)0;
            MemoryStream body = new MemoryStream();
            WriteString(body, topic);
            if (qosLevel > 0) WriteUShort(body, messageId);
            body.Write(message, 0, message.Length);
            // Nothing is kept for resending, so a QoS 1 message that gets no PUBACK is lost in
            // this stub, unlike M2Mqtt, which retries messages that are not acknowledged.
            Send((byte)(0x30 | (qosLevel << 1) | (retain ? 1 : 0)), body.ToArray());
            if (qosLevel == 0) MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs());
            return messageId;
        }

        public void Disconnect()
        {
            disconnecting = true;
            try
            {
                Send(0xE0, new byte[0]);
            }
            catch (Exception)
            {
                // The link is already gone: nothing left to tell the broker.
            }
            Close();
        }

        private void ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    byte header;
                    byte[] body = ReadPacket(out header);
                    switch (header & 0xF0)
                    {
                        case 0x30:
                            int qos = (header >> 1) & 0x03;
                            int topicLength = (body[0] << 8) | body[1];
                            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                            int offset = 2 + topicLength;
                            if (qos > 0)
                            {
                                Send(qos == 1 ? (byte)0x40 : (byte)0x50, new[] { body[offset], body[offset + 1] });
                                offset += 2;
                            }
                            byte[] payload = new byte[body.Length - offset];
                            Array.Copy(body, offset, payload, 0, payload.Length);
                            MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, payload));
                            break;
                        case 0x60:
                            Send(0x70, new[] { body[0], body[1] });
                            break;
                        // MqttMsgPublished carries no message id here, and a PUBREC for an
                        // outgoing QoS 2 publish gets no PUBREL, unlike M2Mqtt, which answers
                        // PUBREC with PUBREL and reports each message's id and whether it was
                        // delivered.
                        case 0x40:
                            MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs());
                            break;
                        case 0x90:
                            // MqttMsgSubscribed carries no message id or granted QoS levels in
                            // this stub, unlike M2Mqtt, whose event arguments hold both, so a
                            // SUBACK cannot be matched to the id that Subscribe returned.
                            MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs());
                            break;
                        case 0xB0:
                            MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs());
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Close();
                if (!disconnecting)
                {
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void Ping()
        {
            try
            {
                // No PINGRESP is awaited in this stub, since the receive loop drops it, unlike
                // M2Mqtt, which closes the link when the broker does not answer a ping in time.
                Send(0xC0, new byte[0]);
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void Close()
        {
            IsConnected = false;
            keepAliveTimer?.Dispose();
            tcpClient?.Close();
        }

        private ushort NextMessageId()
        {
            // 1 to 65535: MQTT reserves 0.
            return (ushort)((uint)Interlocked.Increment(ref lastMessageId) % 0xFFFF + 1);
        }

        private void Send(byte header, byte[] body)
        {
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            lock (sendLock)
            {
                stream.Write(packet.ToArray(), 0, (int)packet.Length);
            }
        }

        private byte[] ReadPacket(out byte header)
        {
            header = ReadByte();
            int length = 0;
            int multiplier = 1;
            byte digit;
            do
            {
                digit = ReadByte();
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            byte[] body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) throw new IOException("connection closed");
                read += n;
            }
            return body;
        }

        private byte ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0) throw new IOException("connection closed");
            return (byte)b;
        }

        private static void WriteUShort(Stream s, ushort value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)(value & 0xFF));
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            WriteUShort(s, (ushort)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
