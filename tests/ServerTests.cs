/*
 * Runs the program's XmlBuilder requests through XmlService against an InvoiceServer started on a
 * free port for each test, with the program's service setting pointed at it. The tests cover
 * start-up time and parameters, saving a company and uploading its version, refused or unreachable
 * saves, and buyer codes fed to Global's private CodeReceive, whose records are then read back
 * from SQLite. Dispose stops the server and clears IsInitialize, which BindSavedCompany sets.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Jalsaria.Helper;
using Jalsaria.Xml;
using LanlerioServer;
using VelroDex;
using Xunit;

namespace Jalsaria.Tests
{
    /// <summary>The program's requests against the stand-in server on a free port of this machine.</summary>
    public class ServerTests : TestSetup, IDisposable
    {
        private readonly InvoiceServer server;

        public ServerTests()
        {
            server = new InvoiceServer("http://127.0.0.1:" + FreePort() + "/");
            server.Start();
            // InvoiceServer treats every path other than the feedback page as a SOAP call, so any
            // path under its prefix works here.
            PointServiceAt(server.Url + "/LanlerioService");
        }

        public void Dispose()
        {
            server.Dispose();
            Global.IsInitialize = false;
        }

        internal static int FreePort()
        {
            // Port 0 makes the system pick a free port; the port is read and the listener stopped
            // so the caller can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void PointServiceAt(string url)
        {
            // Only the in-memory value changes, since Save is not called.
            Properties.Settings.Default["Jalsaria_LanlerioWebService_LanlerioService"] = url;
        }

        private static EnterInfo Company(string seq = "")
        {
            // An empty seq asks for a new company; the server then makes a GUID seq.
            return new EnterInfo { TaxpayerSeq = seq, TaxpayerCode = "91110000SELLER01", TaxDeviceNo = "661234567890", TaxpayerName = "卖方公司", STATUS = "未导入" };
        }

        private static bool Save(EnterInfo company, out string seq, out string updateTime)
        {
            return XmlService.XmlService.Instance.GetResponseSeqForTaxpayerInfoSaveRequest(XmlBuilder.Instance.TaxpayerInfoSaveRequest(company), out seq, out updateTime);
        }

        [Fact]
        public void StartUpGetsServerTimeAndParameters()
        {
            // The difference is preset to five hours so the assertion shows the call replaced it.
            Global.TimeSpanDiff = TimeSpan.FromHours(5);
            Assert.True(XmlService.XmlService.Instance.GetResponseForGetSysTimeRequest(XmlBuilder.Instance.GetSysTimeRequest()));
            Assert.True(Math.Abs(Global.TimeSpanDiff.TotalSeconds) < 5);

            Assert.True(XmlService.XmlService.Instance.GetResponseForGetSysParameterRequest(XmlBuilder.Instance.GetSysParameterRequest()));
            // The server answers four numbered keys plus server_url; the keys are sorted before
            // comparing, so their order does not matter.
            Assert.Equal(new[] { "100101", "100201", "100202", "100203", "server_url" }, Global.DictSystemParam.Keys.OrderBy(k => k));
            Assert.Equal(server.Url, Global.DictSystemParam["server_url"]);
        }

        [Fact]
        public void SavingACompanyGivesASeqThatASecondSaveKeeps()
        {
            Assert.True(Save(Company(), out string seq, out string updateTime));
            Assert.False(string.IsNullOrEmpty(seq));
            Assert.False(string.IsNullOrEmpty(updateTime));

            Assert.True(Save(Company(seq), out string again, out updateTime));
            // Sending the saved seq back makes the server keep it rather than make a new one.
            Assert.Equal(seq, again);

            // The server refuses a version from an unknown seq, so this upload only succeeds
            // because of the saves above.
            Assert.True(XmlService.XmlService.Instance.GetResponseForUploadVersionRequest(XmlBuilder.Instance.UploadVersionRequest(seq, "91110000SELLER01", "1234567890", "1.0.0")));
            Assert.Equal("1.0.0", server.Versions[seq]);
        }

        [Fact]
        public void RefusedOrUnreachableSaveReturnsFalse()
        {
            EnterInfo nameless = Company();
            nameless.TaxpayerName = "";
            // On a refusal the seq out parameter holds the server's message, which names the empty
            // company name.
            Assert.False(Save(nameless, out string message, out string updateTime));
            Assert.Contains("企业名称", message);

            // A freshly probed port has no server on it, so the call cannot connect and seq is
            // expected to be "".
            PointServiceAt("http://127.0.0.1:" + FreePort() + "/LanlerioService");
            Assert.False(Save(Company(), out string seq, out updateTime));
            Assert.Equal("", seq);
        }

        private static void Scan(string code)
        {
            CommBarHelper gun = new CommBarHelper { Code = "\\000026" + code + "\r" };
            // CodeReceive is private and static, so it is reached by reflection; GetMethod returns
            // null if it is not found, and Invoke then throws.
            typeof(Global).GetMethod("CodeReceive", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { gun });
        }

        private static void BindSavedCompany()
        {
            Assert.True(Save(Company(), out string seq, out string updateTime));
            Global.TaxpayerSeq = seq;
            Global.TaxpayerCode = "91110000SELLER01";
            Global.TaxDeviceNo = "1234567890";
            Global.IsInitialize = true;
        }

        [Fact]
        public void ScannedBuyerIsStoredThenUpdated()
        {
            BindSavedCompany();

            Scan("BUYER0000001");
            DataTable rows = SqliteHelper.Instance.GetInvoiceInfo();
            Assert.Single(rows.Rows);
            Assert.Equal("INV-0001", rows.Rows[0]["InvoiceKey"]);
            // The server sends Address and Bank in Base64, so these checks show the program
            // decoded them before storing.
            Assert.Equal("示例市示例路1号", rows.Rows[0]["Address"]);
            Assert.Equal("示例银行示例支行", rows.Rows[0]["Bank"]);

            InvoiceInfo changed = new InvoiceInfo { InvoiceKey = "INV-0001", TaxpayerName = "旧名称" };
            SqliteHelper.Instance.UpdateInvoiceInfo(changed);
            // After the stored name is changed, a second scan of the same code must still leave
            // one row, with the server's name put back: a known InvoiceKey is updated, not
            // inserted again.
            Scan("BUYER0000001");
            rows = SqliteHelper.Instance.GetInvoiceInfo();
            Assert.Single(rows.Rows);
            Assert.Equal("示例采购有限公司", rows.Rows[0]["TaxpayerName"]);
        }

        [Fact]
        public void ScanIsDroppedBeforeStartOrWithoutCompanyOrForAnUnknownCode()
        {
            BindSavedCompany();
            // Each condition is restored before the next scan, so each of the three scans fails
            // for one reason only: not started, no company seq, or a code the server does not
            // know.
            Global.IsInitialize = false;
            Scan("BUYER0000001");
            Global.IsInitialize = true;
            string seq = Global.TaxpayerSeq;
            Global.TaxpayerSeq = "";
            Scan("BUYER0000001");
            Global.TaxpayerSeq = seq;
            Scan("NOSUCHCODE01");

            Assert.Empty(SqliteHelper.Instance.GetInvoiceInfo().Rows);
        }
    }
}
