/*
 * Starts a mosquitto broker of its own on a free loopback port for each test, points Global's
 * broker parameters at it, and gives each test a unique TaxpayerSeq to use as its topic. The tests
 * then use MqttClientService to connect, subscribe, publish and unsubscribe, and also check
 * connecting with no broker and losing the broker. Dispose kills the broker if it still runs and
 * calls SetInstanceNull before the next test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Jalsaria.MqttService;
using Newtonsoft.Json;
using VelroDex;
using Xunit;

namespace Jalsaria.Tests
{
    /// <summary>MqttClientService as the program uses it, against mosquitto on a free port of this machine.</summary>
    public class MqttTests : TestSetup, IDisposable
    {
        private readonly int port = ServerTests.FreePort();
        private readonly Process broker;

        public MqttTests()
        {
            string config = Path.Combine(Path.GetDirectoryName(Global.DatabasePath), "mosquitto.conf");
            // The config is written beside the database file and binds the listener to loopback
            // only; anonymous access lets the client connect without credentials.
            File.WriteAllText(config, "listener " + port + " 127.0.0.1\nallow_anonymous true\n");
            // The fixed system path is used when it exists; otherwise the name is looked up on
            // PATH.
            broker = Process.Start(new ProcessStartInfo(File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto", "-c " + config) { UseShellExecute = false });
            // Polls up to 50 times at 100 ms, about five seconds, until a TCP connect succeeds; if
            // the broker never listens the loop just ends and the test fails later.
            for (int i = 0; i < 50 && !Listening(); i++)
            {
                Thread.Sleep(100);
            }
            Global.DictSystemParam = new Dictionary<string, string> { { "100201", "127.0.0.1" }, { "100202", port.ToString() } };
            Global.TaxpayerSeq = "seq" + Guid.NewGuid().ToString("N");
        }

        public void Dispose()
        {
            // Two tests kill the broker themselves, so it is only killed here if it is still
            // running.
            if (!broker.HasExited)
            {
                broker.Kill();
            }
            MqttClientService.CreateInstance().SetInstanceNull();
        }

        private bool Listening()
        {
            try
            {
                // The TcpClient constructor connects at once and throws SocketException when
                // nothing listens on the port.
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void PushedRecordArrivesOnTheCompanysTopicUntilUnsubscribed()
        {
            MqttClientService service = MqttClientService.CreateInstance();
            Assert.True(service.Connect());
            var client = service.SubscribeClient;
            // A second Connect while already connected must succeed and keep the same client
            // object.
            Assert.True(service.Connect());
            Assert.Same(client, service.SubscribeClient);

            BlockingCollection<string> received = new BlockingCollection<string>();
            // One AutoResetEvent serves both subscribe and unsubscribe acknowledgements; it resets
            // after each successful wait, so the later wait needs a new acknowledgement.
            AutoResetEvent acknowledged = new AutoResetEvent(false);
            client.MqttMsgPublishReceived += (s, e) => received.Add(e.Topic + "|" + Encoding.UTF8.GetString(e.Message));
            client.MqttMsgSubscribed += (s, e) => acknowledged.Set();
            client.MqttMsgUnsubscribed += (s, e) => acknowledged.Set();
            client.Subscribe(new[] { Global.TaxpayerSeq }, new byte[] { 1 });
            Assert.True(acknowledged.WaitOne(5000));

            MqttInfo pushed = new MqttInfo { BeanID = "InvoiceInfo", Para = new ParaInfo { CreateDateTime = "2026-12-14 09:30:00", InvoiceKey = "k-mqtt", TaxpayerName = "推送公司", TaxpayerCode = "9133" } };
            Assert.True(service.PublishInfo(Global.TaxpayerSeq, pushed));

            Assert.True(received.TryTake(out string message, 5000));
            Assert.StartsWith(Global.TaxpayerSeq + "|", message);
            // Each message is recorded as "topic|payload"; the topic is "seq" plus hex digits and
            // holds no '|', so the first '|' is the separator.
            InvoiceInfo record = JsonConvert.DeserializeObject<MqttInfo>(message.Substring(message.IndexOf('|') + 1)).Para.ToInvoiceInfo();
            Assert.Equal(new[] { "k-mqtt", "推送公司", "9133", "未导入", "2026-12-14 09:30:00" },
                new[] { record.InvoiceKey, record.TaxpayerName, record.TaxpayerCode, record.Status, record.UpdateDate });

            client.Unsubscribe(new[] { Global.TaxpayerSeq });
            Assert.True(acknowledged.WaitOne(5000));
            // After unsubscribing, publishing must still succeed, but nothing may arrive within
            // one second.
            Assert.True(service.PublishInfo(Global.TaxpayerSeq, pushed));
            Assert.False(received.TryTake(out message, 1000));
        }

        [Fact]
        public void ConnectFailsWithoutABroker()
        {
            broker.Kill();
            // Waiting for exit makes sure the port is closed before Connect is tried.
            broker.WaitForExit();

            Assert.False(MqttClientService.CreateInstance().Connect());
        }

        [Fact]
        public void StoppedBrokerRaisesConnectionClosed()
        {
            MqttClientService service = MqttClientService.CreateInstance();
            Assert.True(service.Connect());
            ManualResetEvent closed = new ManualResetEvent(false);
            service.SubscribeClient.ConnectionClosed += (s, e) => closed.Set();

            broker.Kill();

            // The kill is not awaited here; the five-second wait covers the time the client needs
            // to notice the closed socket.
            Assert.True(closed.WaitOne(5000));
            Assert.False(service.SubscribeClient.IsConnected);
        }
    }
}
