using System.Collections.Generic;
using System.IO.Ports;

namespace Jalsaria.Helper
{
    /// <summary>
    /// The barcode gun's serial port. Code holds the last scan read from it.
    /// </summary>
    public class CommBarHelper
    {
        public SerialPort serialPort;

        public string Code { get; set; }

        public bool IsOpen
        {
            get { return serialPort != null && serialPort.IsOpen; }
        }

        /// <summary>
        /// Fills Global.ComSerialPorts with this machine's serial ports, each under its own name.
        /// </summary>
        public void GetComName()
        {
            Dictionary<string, string> ports = new Dictionary<string, string>();
            foreach (string name in SerialPort.GetPortNames())
            {
                ports[name] = name;
            }
            Global.ComSerialPorts = ports;
        }

        /// <summary>
        /// A new port each time, since CloseCommBarHelper disposes the old one.
        /// </summary>
        public void SerialPortValue(string portName, int baudRate)
        {
            serialPort = new SerialPort(portName, baudRate);
        }

        public bool Open()
        {
            try
            {
                serialPort.Open();
            }
            catch (System.Exception e)
            {
                ObriRel.LogHelper.ErrorLog("CommBarHelper Open Error:", e);
            }
            return IsOpen;
        }

        public void Close()
        {
            if (IsOpen)
            {
                serialPort.Close();
            }
        }
    }
}
