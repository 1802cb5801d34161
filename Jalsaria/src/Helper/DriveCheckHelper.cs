using ObriRel;
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Cryp_Ctl;

namespace Jalsaria.Helper
{
    public class DriveCheckHelper
    {
        /// <summary>
        /// Reads the taxpayer id, name and device number from the single plugged-in device and
        /// copies them into Global. Code 0 means no device or more than one, code 3 several by
        /// the type query, and any other nonzero code a device that did not open; Global is then
        /// left as it was. Code -100 means an exception was thrown, for example when CryptCtl
        /// cannot be created.
        /// </summary>
        public static Msg GetTaxInfo()
        {
            Msg taxInfoMsg = new Msg();
            CryptCtl cryptCtl = null;
            try
            {
                //检查设备个数
                string cntStr = Marshal.PtrToStringAnsi(NativeMethods.GetSKSBCount());
               
                // The first two characters are read as single digits and summed. For example "10"
                // gives 1 and passes, while "11" gives 2 and is rejected. A non-digit character
                // throws and ends in the catch block.
                if (cntStr != "" && cntStr.Length >= 2)
                {
                    int cnt = int.Parse(cntStr.Substring(0, 1)) + int.Parse(cntStr.Substring(1, 1));
                    if (cnt > 1)
                    {
                        taxInfoMsg.Code = 0;
                        taxInfoMsg.MsgData = "当前机器有多个盘";
                        return taxInfoMsg;
                    }
                    if (cnt != 1)
                    {
                        taxInfoMsg.Code = 0;
                        taxInfoMsg.MsgData = "未检测到税盘";
                        return taxInfoMsg;
                    }
                }
                else
                {
                    taxInfoMsg.Code = 0;
                    taxInfoMsg.MsgData = "未检测到税盘";
                    return taxInfoMsg;
                }

                int type = NativeMethods.GetSKSBType();
                if (type == 0)
                {
                    taxInfoMsg.Code = type;
                    taxInfoMsg.MsgData = "请插入税控盘或者金税盘";
                    return taxInfoMsg;
                }
                else if (type == 3)
                {
                    taxInfoMsg.Code = type;
                    taxInfoMsg.MsgData = "当前机器有多个盘,请拔掉其它的盘,只保留一个";
                    return taxInfoMsg;
                }

                cryptCtl = new CryptCtl();

                string csp = "";
                if (type == 1)
                {
                    csp = "Aisino Cryptographic Service Provider V1.0";
                }
                else if (type == 2)
                {
                    csp = "NISEC CSP V1.0";
                }
                cryptCtl.OpenDevice(csp, "");

                var retMsg = cryptCtl.strResult;
                var errCode = cryptCtl.ErrCode;
                taxInfoMsg.Code = errCode;
                // Any other error code is left in Code as returned, with the device's own text.
                if (errCode == 0x0000b9)
                {
                    //驱动安装出错
                    taxInfoMsg.Code = -1;
                    taxInfoMsg.MsgData = "请安装USB驱动后重试!";
                    return taxInfoMsg;
                }
                if (errCode != 0)
                {
                    taxInfoMsg.MsgData = retMsg;
                    return taxInfoMsg;
                }

                string strCert = "";
                // Every GetCertInfo call overwrites strResult, so each field must be read right
                // after its own call.
                cryptCtl.GetCertInfo(strCert, 71);
                taxInfoMsg.TaxpayerId = cryptCtl.strResult;
                Global.TaxpayerCode = taxInfoMsg.TaxpayerId;
                cryptCtl.GetCertInfo(strCert, 27);
                taxInfoMsg.OrgName = cryptCtl.strResult;
                Global.TaxpayerName = taxInfoMsg.OrgName;
                cryptCtl.GetCertInfo(strCert, 70);
                taxInfoMsg.DiscId = cryptCtl.strResult;
                // Drops the first two characters: "AB123" becomes "123". A two-character value
                // becomes empty, and a shorter one is kept whole.
                Global.TaxDeviceNo = taxInfoMsg.DiscId.Length >= 2 ? taxInfoMsg.DiscId.Substring(2) : taxInfoMsg.DiscId;
                cryptCtl.CloseDevice();
                return taxInfoMsg;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.GetTaxInfo error", ex);
                taxInfoMsg.Code = -100;
                taxInfoMsg.MsgData = "请安装【证书应用安全客户端控件】后重试!";
                return taxInfoMsg;
            }
        }
    }
}
