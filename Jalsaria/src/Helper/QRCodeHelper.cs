/*
 * Encodes system parameter 100101, "?P=" and the taxpayer sequence as a QR image in
 * Global.QrCodePic; returns "成功" on success and an empty string when anything throws.
 */
using VelroDex;
using ObriRel;
using System;
using System.Text;
using ThoughtWorks.QRCode.Codec;

namespace Jalsaria.Helper
{
    public class QRCodeHelper
    {
        public static string CreateQRCode(EnterInfo info)
        {
            String flag = "";
            String barcodeString;
            try
            {
                barcodeString = Global.DictSystemParam["100101"] + "?P=" + info.TaxpayerSeq;//服务端url + 税务编码
                QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
                // Sets the size multiplier for each module of the image.
                qrCodeEncoder.QRCodeScale = 7;
                Global.QrCodePic = qrCodeEncoder.Encode(barcodeString, Encoding.UTF8);
                flag = "成功";
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("CreateQRCode Error:", ex);
            }
            return flag;
        }
    }
}
