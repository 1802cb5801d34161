/*
 * Checks QRCodeHelper.CreateQRCode: with the QR page parameter set it must answer "成功" and leave
 * in Global.QrCodePic an image that decodes to that page plus the company's seq; without the
 * parameter it must answer "" and log the error.
 */
using System.Collections.Generic;
using Jalsaria.Helper;
using VelroDex;
using Xunit;
using ZXing;

namespace Jalsaria.Tests
{
    public class QRCodeTests : TestSetup
    {
        [Fact]
        public void SavedCompanysCodeLeadsToTheBuyersPage()
        {
            Global.DictSystemParam = new Dictionary<string, string> { { "100101", "http://127.0.0.1:18088/buyer/qr" } };

            Assert.Equal("成功", QRCodeHelper.CreateQRCode(new EnterInfo { TaxpayerSeq = "seq42" }));

            Result decoded = new BarcodeReader().Decode(Global.QrCodePic);
            Assert.Equal("http://127.0.0.1:18088/buyer/qr?P=seq42", decoded.Text);
            // Assumes 7 pixels per module and four quiet-zone modules on each side. For example, a
            // width of 231 gives 231 / 7 - 8 = 25 modules, and (25 - 21) % 4 = 0 matches a QR size
            // of 21 + 4k.
            int modules = Global.QrCodePic.Width / 7 - 8;
            Assert.Equal(0, Global.QrCodePic.Width % 7);
            Assert.Equal(0, (modules - 21) % 4);
        }

        [Fact]
        public void WithoutTheQrPageParameterNothingIsMadeAndTheErrorLogged()
        {
            Global.DictSystemParam = new Dictionary<string, string>();

            Assert.Equal("", QRCodeHelper.CreateQRCode(new EnterInfo { TaxpayerSeq = "seq42" }));
            Assert.Contains("CreateQRCode Error", LibraryTests.ReadLog("error.log"));
        }
    }
}
