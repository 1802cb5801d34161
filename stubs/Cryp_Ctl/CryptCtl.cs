// Stand-in for the tax device's certificate control (Cryp_Ctl.CryptCtl). The device is not
// rebuilt: its certificate fields come from environment variables, TAXDEVICE_TAXPAYER_ID (71),
// TAXDEVICE_NAME (27) and TAXDEVICE_NO (70). Without TAXDEVICE_NO no device is there: OpenDevice
// fails with error 1 and says so in strResult.
using System;

namespace Cryp_Ctl
{
    public class CryptCtl
    {
        private bool opened;

        public string strResult { get; private set; } = "";

        public int ErrCode { get; private set; }

        public void OpenDevice(string csp, string password)
        {
            opened = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TAXDEVICE_NO"));
            ErrCode = opened ? 0 : 1;
            strResult = opened ? "" : "未找到税盘";
        }

        public void GetCertInfo(string cert, int type)
        {
            string name = type == 71 ? "TAXDEVICE_TAXPAYER_ID" : type == 27 ? "TAXDEVICE_NAME" : type == 70 ? "TAXDEVICE_NO" : null;
            strResult = opened && name != null ? Environment.GetEnvironmentVariable(name) ?? "" : "";
        }

        public void CloseDevice()
        {
            opened = false;
        }
    }
}
