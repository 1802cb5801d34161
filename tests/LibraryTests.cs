/*
 * Holds three independent checks: the request envelope XmlBuilder produces, the conversion of a
 * pushed ParaInfo into a stored InvoiceInfo, and LogHelper writing info and error entries to
 * separate files. ReadLog is shared with QRCodeTests, which uses it to look for logged errors.
 */
using System;
using System.IO;
using System.Xml;
using Jalsaria.Xml;
using ObriRel;
using VelroDex;
using Xunit;

namespace Jalsaria.Tests
{
    public class LibraryTests : TestSetup
    {
        [Fact]
        public void XmlBuilderRequestCarriesBusinessAndFields()
        {
            string request = XmlBuilder.Instance.UploadQRCODERequest("seq-1", "91110000TEST", "499000", "Y29kZQ==");

            XmlDocument document = new XmlDocument();
            document.LoadXml(request);
            Assert.Equal("UploadQRCODE", document.SelectSingleNode("/root/head/business").InnerText);
            // The content element carries a second XML document as its text, so it is parsed again
            // from InnerText before its fields can be queried.
            XmlDocument content = new XmlDocument();
            content.LoadXml(document.SelectSingleNode("/root/body/content").InnerText);
            Assert.Equal("seq-1", content.SelectSingleNode("/UploadQRCODERequest/TaxpayerSeq").InnerText);
            Assert.Equal("91110000TEST", content.SelectSingleNode("/UploadQRCODERequest/TaxpayerCode").InnerText);
            Assert.Equal("499000", content.SelectSingleNode("/UploadQRCODERequest/TaxDeviceNo").InnerText);
            Assert.Equal("Y29kZQ==", content.SelectSingleNode("/UploadQRCODERequest/QRCODE").InnerText);
        }

        [Fact]
        public void ParaInfoBecomesUnimportedInvoiceInfo()
        {
            ParaInfo para = new ParaInfo
            {
                CreateDateTime = "2026-03-04T05:06:07", InvoiceKey = "k1", TaxpayerName = "买方公司", TaxpayerCode = "9111",
                Address = "路1号", Telephone = "010-12345678", Bank = "银行", BankAccount = "6222", Phone = "13812345678", MailAddress = "a@b.cn"
            };

            InvoiceInfo info = para.ToInvoiceInfo();

            Assert.Equal(new[] { "k1", "买方公司", "9111", "路1号", "010-12345678", "银行", "6222", "13812345678", "a@b.cn" },
                new[] { info.InvoiceKey, info.TaxpayerName, info.TaxpayerCode, info.Address, info.Telephone, info.Bank, info.BankAccount, info.Phone, info.MailAddress });
            // The input sets no status, yet the record is expected to come out marked "未导入".
            Assert.Equal("未导入", info.Status);
            // The T separator of "2026-03-04T05:06:07" is expected to become a space, giving
            // "2026-03-04 05:06:07".
            Assert.Equal("2026-03-04 05:06:07", info.UpdateDate);
        }

        [Fact]
        public void LogEntriesReachTheirFiles()
        {
            // A fresh marker makes the searched lines unique to this run, since the log files can
            // already hold entries from earlier tests.
            string marker = Guid.NewGuid().ToString("N");

            LogHelper.WriteLog("info " + marker);
            LogHelper.ErrorLog("error " + marker, new InvalidOperationException("boom " + marker));

            Assert.Contains("info " + marker, ReadLog("info.log"));
            string errors = ReadLog("error.log");
            Assert.Contains("error " + marker, errors);
            Assert.Contains("boom " + marker, errors);
            // Checks the reverse as well: an info entry must not be copied into error.log.
            Assert.DoesNotContain("info " + marker, errors);
        }

        internal static string ReadLog(string name)
        {
            string path = Path.Combine(Folder, "TestLog", name);
            // FileShare.ReadWrite lets the file be opened even while it is still held open for
            // writing, where a plain read share would fail.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
