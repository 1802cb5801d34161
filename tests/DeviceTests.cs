/*
 * Checks DriveCheckHelper.GetTaxInfo by describing a device through five environment variables
 * that Read sets before each call and Dispose removes after each test. Each test then asserts on
 * the returned Msg and on the company fields left in Global. A readable single device is expected
 * to bind the company, while every other case is expected to come back as a report that leaves the
 * company already in Global untouched.
 */
using System;
using Jalsaria.Helper;
using Xunit;

namespace Jalsaria.Tests
{
    /// <summary>DriveCheckHelper.GetTaxInfo on the device stand-ins (Lib\GetSKSB.dll and Cryp_Ctl).</summary>
    public class DeviceTests : TestSetup, IDisposable
    {
        private static readonly string[] Variables = { "TAXDEVICE_COUNT", "TAXDEVICE_TYPE", "TAXDEVICE_TAXPAYER_ID", "TAXDEVICE_NAME", "TAXDEVICE_NO" };

        /// <summary>
        /// xUnit calls Dispose after each test, and setting a variable to null removes it, so no
        /// device description leaks into the next test.
        /// </summary>
        public void Dispose()
        {
            foreach (string name in Variables)
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        /// <summary>
        /// Every argument is written as given, so a null deviceNo removes TAXDEVICE_NO rather than
        /// setting it to an empty string.
        /// </summary>
        private static Msg Read(string count, string type = "1", string deviceNo = "661234567890")
        {
            Environment.SetEnvironmentVariable("TAXDEVICE_COUNT", count);
            Environment.SetEnvironmentVariable("TAXDEVICE_TYPE", type);
            Environment.SetEnvironmentVariable("TAXDEVICE_TAXPAYER_ID", "91110000SELLER01");
            Environment.SetEnvironmentVariable("TAXDEVICE_NAME", "卖方公司");
            Environment.SetEnvironmentVariable("TAXDEVICE_NO", deviceNo);
            return DriveCheckHelper.GetTaxInfo();
        }

        [Fact]
        public void OneDeviceBindsTheCompanyFromItsCertificate()
        {
            Msg msg = Read("10");

            Assert.True(string.IsNullOrEmpty(msg.MsgData));
            Assert.Equal("91110000SELLER01", Global.TaxpayerCode);
            Assert.Equal("卖方公司", Global.TaxpayerName);
            // The device number is read as "661234567890" and expected back as "1234567890", with
            // its first two characters dropped.
            Assert.Equal("1234567890", Global.TaxDeviceNo);
        }

        /// <summary>
        /// Each row pairs a count string with the Msg.Code and MsgData expected; only the
        /// unreadable "x1" is expected to carry a nonzero code.
        /// </summary>
        [Theory]
        [InlineData("11", 0, "当前机器有多个盘")]
        [InlineData("00", 0, "未检测到税盘")]
        [InlineData("x1", -100, "请安装【证书应用安全客户端控件】后重试!")]
        public void NoneSeveralOrAnUnreadableCountIsReported(string count, int code, string message)
        {
            Msg msg = Read(count);

            Assert.Equal(code, msg.Code);
            Assert.Equal(message, msg.MsgData);
        }

        [Theory]
        [InlineData("3", "661234567890", 3)]
        [InlineData("1", null, 1)]
        public void SeveralByTypeOrADeviceThatDoesNotOpenIsReportedAndKeepsTheBoundCompany(string type, string deviceNo, int code)
        {
            // This is set before the read so the last assertion can show that a failed read does
            // not overwrite a company already bound.
            Global.TaxpayerCode = "91110000BOUND001";

            Msg msg = Read("10", type, deviceNo);

            Assert.Equal(code, msg.Code);
            Assert.False(string.IsNullOrEmpty(msg.MsgData));
            Assert.Equal("91110000BOUND001", Global.TaxpayerCode);
        }
    }
}
