using System;
using System.Linq;
using System.Xml;
using System.Globalization;
using SELLELIN.valreNo.EditModel.Comm;

using System.ComponentModel;

namespace SELLELIN.valreNo.EditModel.HWModel
{
    /// <summary>
    /// Serial port device; Port is the COM number, and the line settings are kept as raw attribute
    /// strings.
    /// </summary>
    public class SerialPort : DevInst
    {
        /// <summary>
        /// the software port, for example, 1 in the string COM1 which is installed in the appliance
        /// </summary>
        public int Port;

        public string Baud
        {
            get { return baud; }
            set { baud = value; }
        }
        public string DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }
        public string StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }
        public string Parity
        {
            get { return parity; }
            set { parity = value; }
        }
        public string RS485TX
        {
            get { return rs485Tx; }
            set { rs485Tx = value; }
        }

        private string baud;
        private string dataBits;
        private string stopBits;
        private string parity;
        private string rs485Tx;

        public override DevInst.DisplayType DisplayStatus
        {
            get
            {
                if (!Configured)
                    return DevInst.DisplayType.notConfigured;
                else if (bHWMismatch)
                    return DevInst.DisplayType.hwMismatch;
                else
                    return DevInst.DisplayType.configured;
            }

            // The status is derived from Configured and bHWMismatch; setting it only raises the
            // change notification so bindings read it again.
            set
            {
                OnPropertyChanged("DisplayStatus");
            }
        }

        public override string ActualModName => "The appliance does not have enough serial ports to support this port's configuration";

        #region Constructors
        public SerialPort(HWObject parent, string name)
            : base(parent, name)
        {
            ModName = name;
            Configured = false;
            IsBridge = true;
            IsCPU = false;
        }

        public SerialPort(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {
            IsBridge = true;
            IsCPU = false;
        }
        #endregion

        #region Access methods

        protected override void GetAttrs(XmlElement elem)
        {
            base.GetAttrs(elem);
            string ioPort = elem.GetAttribute("IoPort");
            // A missing attribute, a value without the "COM" prefix or a non-numeric suffix falls
            // back to port 1.
            if (string.IsNullOrEmpty(ioPort) || !ioPort.StartsWith("COM") || !int.TryParse(ioPort.Substring(3), NumberStyles.Integer, CultureInfo.InvariantCulture, out Port))
                Port = 1;
            
            baud = elem.GetAttribute("Baud"); 
            dataBits = elem.GetAttribute("Data");
            stopBits = elem.GetAttribute("Stop");
            parity = elem.GetAttribute("Parity"); 
            rs485Tx = elem.GetAttribute("RS485TX"); 
        }

        protected override void SetAttrs(XmlElement elem)
        {
            base.SetAttrs(elem);
            elem.SetAttribute("IoPort", "COM" + Port.ToString());
            elem.SetAttribute("Baud", baud);
            elem.SetAttribute("Data", dataBits);
            elem.SetAttribute("Stop", stopBits);
            elem.SetAttribute("Parity", parity);
            elem.SetAttribute("RS485TX", rs485Tx);
        }

        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            SerialPort serialPort = devInst as SerialPort;
            if (serialPort != null)
            {
                Port = serialPort.Port;
                Baud = serialPort.Baud;
                DataBits = serialPort.DataBits;
                StopBits = serialPort.StopBits;
                Parity = serialPort.Parity;
                RS485TX = serialPort.RS485TX;
            }
        }

        /// <summary>
        /// Changes the serial port and renames the port where it still carries its automatic name
        /// </summary>
        /// <param name="config"> The configuration </param>
        /// <param name="newPort"> The new port number </param>
        public void ChangePort(UIConfig config, int newPort)
        {
            // A name the user changed is kept; only the automatic name follows the port, and only
            // if the new name is unique among devices and serial ports.
            string autoPortName = CreateAutoName(Port);
            if (Name == autoPortName)
            {
                string newAutoName = CreateAutoName(newPort);
                if (config.IsDeviceNameUnique(newAutoName) && config.SerialPorts.IsSerialPortNameUnique(newAutoName))
                {
                    Name = newAutoName;
                    ConfiguredName = newAutoName;
                }
            }
            // The port changes even when the rename was skipped.
            Port = newPort;
        }

        public string CreateAutoName(int port)
        {
            return CreateAutoName("COM" + port.ToString());
        }

        public string CreateAutoName(string strPort)
        {
            // Needs a parent; e.g. parent display name "Ports" and "COM2" give "Ports.COM2".
            return parent.DisplayName + "." + strPort;
        }
        #endregion
    }

    public class SerialPorts : DrvInst
    {
        public static uint nPorts = 0;

        public ObsConfigObjCollection<DrvInst> DrvInsts { get { return drvInsts; } }
        private ObsConfigObjCollection<DrvInst> drvInsts = new ObsConfigObjCollection<DrvInst>();

        #region Constructors
        public SerialPorts(string name) : base(name)
        {

        }
        #endregion

        /// <summary>
        /// Returns whether or not the serial port is in use by any existing serial port instances the app has
        /// </summary>
        /// <param name="port"> Serial port to look for </param>
        /// <returns> True if the port is in use, false otherwise </returns>
        public bool IsPortInUse(int port)
        {
            foreach (DevInst ldi in DevInsts)
            {
                SerialPort uldi = ldi as SerialPort;
                // A port held only by an unconfigured instance counts as free.
                if (uldi != null && uldi.Port == port)
                    if (uldi.Configured)
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a serial device from the serial ports logical hierarchy
        /// </summary>
        /// <param name="path"> Path of the serial device to find </param>
        public DevInst GetSerialDevice(string path)
        {
            foreach (DevInst di in DevInsts)
            {
                if (di.Path == path)
                    return di;
            }
            return null;
        }

        /// <summary>
        /// Checks to see if a serial port's name is unique across all serial ports, here because of
        /// the altered behavior of the logical hierarchies which keep serial ports under one instance
        /// of a "port" driver instance
        /// </summary>
        /// <param name="name"> The name to check with </param>
        public bool IsSerialPortNameUnique(string name)
        {
            foreach (DevInst di in DevInsts)
            {
                if (di.Name == name)
                    return false;
            }
            return true;
        }
    }
}
