/*
 * The window binds ComPorts and CommNum to choose a port and BarcodeGun to a switch, and the
 * BarcodeGun setter does all the work. Turning the switch on saves COMMNUM only after
 * Global.ApplyCommBar succeeds; turning it off clears the port both in memory and in the database.
 */
using System.Collections.Generic;
using System.Linq;
using Jalsaria.Helper;
using Microsoft.Practices.Prism.ViewModel;

namespace Jalsaria.ViewModel
{
    /// <summary>
    /// The barcode gun's port setting: the port chosen from this machine's serial ports, and a
    /// switch that opens it and keeps it for the next start (COMMNUM) or closes it.
    /// </summary>
    class SettingWindowViewModel : NotificationObject
    {
        private string commNum;

        public SettingWindowViewModel()
        {
            // Global.ComSerialPorts stays null until CommBarHelper.GetComName has run, and the
            // list is then empty.
            ComPorts = Global.ComSerialPorts == null ? new List<string>() : Global.ComSerialPorts.Keys.ToList();
            if (Global.DictSystemInfo != null && Global.DictSystemInfo.ContainsKey("COMMNUM"))
            {
                commNum = Global.DictSystemInfo["COMMNUM"];
            }
        }

        public List<string> ComPorts { get; private set; }

        public string CommNum
        {
            get { return commNum; }
            set
            {
                commNum = value;
                RaisePropertyChanged("CommNum");
            }
        }

        public bool BarcodeGun
        {
            get { return Global.BarcodeGun; }
            set
            {
                if (value)
                {
                    // When no port is chosen, there is no CommBar, or ApplyCommBar fails,
                    // Global.BarcodeGun stays false, but PropertyChanged below still fires, so the
                    // switch falls back to the stored state.
                    if (!string.IsNullOrEmpty(CommNum) && Global.CommBar != null && Global.ApplyCommBar(CommNum))
                    {
                        Global.BarcodeGun = true;
                        // Only the database gets the new port; Global.DictSystemInfo is left as it
                        // was.
                        SqliteHelper.Instance.UpdateSystemInfo("COMMNUM", CommNum);
                    }
                }
                else
                {
                    Global.BarcodeGun = false;
                    Global.CloseCommBarHelper();
                    if (Global.DictSystemInfo != null)
                    {
                        Global.DictSystemInfo["COMMNUM"] = "";
                    }
                    SqliteHelper.Instance.UpdateSystemInfo("COMMNUM", "");
                }
                RaisePropertyChanged("BarcodeGun");
            }
        }
    }
}
