using System;
using System.Globalization;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.HWModel
{
    /// <summary>
    /// Represents a serial port on the appliance.
    /// </summary>
    public class SerialPort : DevInst
    {
        /// <summary>
        /// Port number (stored as xml attribute)
        /// </summary>
        public int Port;

        private string baud;
        private string dataBits;
        private string stopBits;
        private string parity;
        private string rs485Tx;

        public string Baud
        {
            get
            {
                return baud;
            }
            set
            {
                baud = value;
            }
        }

        public string DataBits
        {
            get
            {
                return dataBits;
            }
            set
            {
                dataBits = value;
            }
        }

        public string StopBits
        {
            get
            {
                return stopBits;
            }
            set
            {
                stopBits = value;
            }
        }

        public string Parity
        {
            get
            {
                return parity;
            }
            set
            {
                parity = value;
            }
        }

        public string RS485TX
        {
            get
            {
                return rs485Tx;
            }
            set
            {
                rs485Tx = value;
            }
        }

        /// <summary>
        /// The setter ignores its value and only raises a notification, so views re-read the
        /// computed status.
        /// </summary>
        override public DisplayType DisplayStatus
        {
            get
            {
                if (!Configured)
                {
                    return DisplayType.notConfigured;
                }
                if (this.bHWMismatch)
                {
                    return DisplayType.hwMismatch;
                }
                return DisplayType.configured;
            }
            set
            {
                OnPropertyChanged("DisplayStatus");
            }
        }

        public override string ActualModName
        {
            get
            {
                return "The appliance does not have enough serial ports to support this port's configuration";
            }
        }

        // Creates a new serial port on the backplane
        public SerialPort(HWObject parent, string name)
            : base(parent, name)
        {
            ModName = name;
            Configured = false;
            IsBridge = true;
            IsCPU = false;
        }

        public SerialPort(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        {
            IsBridge = true;
            IsCPU = false;
        }

        protected override void GetAttrs(IXmlElement elem)
        {
            base.GetAttrs(elem);
            // IoPort is stored as "COM<n>", e.g. "COM3" gives Port 3; a missing or malformed value
            // falls back to port 1.
            string portStr = elem.GetAttribute("IoPort");              
            bool validCom = !string.IsNullOrEmpty(portStr) && portStr.StartsWith("COM");
            if (!validCom || !int.TryParse(portStr.Substring(3), NumberStyles.Integer, CultureInfo.InvariantCulture, out this.Port))  // Should not happen - but just to be safe
            {
                this.Port = 1;
            }
            baud = elem.GetAttribute("Baud");
            dataBits = elem.GetAttribute("Data");
            stopBits = elem.GetAttribute("Stop");
            parity = elem.GetAttribute("Parity");
            rs485Tx = elem.GetAttribute("RS485TX");
        }

        protected override void SetAttrs(SELLELIN.Tools.IXmlElement elem)
        {
            base.SetAttrs(elem);
            // Written back in the same "COM<n>" form that GetAttrs parses.
            elem.SetAttribute("IoPort", "COM" + this.Port);
            elem.SetAttribute("Baud", baud);
            elem.SetAttribute("Data", dataBits);
            elem.SetAttribute("Stop", stopBits);
            elem.SetAttribute("Parity", parity);
            elem.SetAttribute("RS485TX", rs485Tx);
        }

        /// <summary>
        /// Port settings are copied only when the source is also a SerialPort; otherwise only the
        /// base settings are copied.
        /// </summary>
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            var other = devInst as SerialPort;
            if (other != null)
            {
                this.Port = other.Port;
                this.Baud = other.Baud;
                this.DataBits = other.DataBits;
                this.StopBits = other.StopBits;
                this.Parity = other.Parity;
                this.RS485TX = other.RS485TX;
            }
        }

        /// <summary>
        /// Changes the port number on a serial port
        /// </summary>
        /// <param name="newPort">The device's new COM port</param>
        /// <param name="newName">If the old COM port followed the "auto-naming" convention, the device
        /// is renamed to this name.</param>        
        public void ChangePort(int newPort, string newName)
        {
            // The old auto-name must be computed from the old Port before Port is overwritten.
            string oldAutoName = CreateAutoName(Port);
            if ((Name == oldAutoName) && (!string.IsNullOrEmpty(newName)))
            {
                Name = newName;
                ConfiguredName = newName;
            }
            Port = newPort;
        }

        /// <summary>
        /// Naming convention to avoid human name entry duplication as the specification
        /// will presumably need to be manually entered anyway.
        /// </summary>
        /// <param name="port">The COM port</param>
        /// <returns></returns>
        public string CreateAutoName(int port)
        {            
          return CreateAutoName("COM" + port);
        }
        /// <summary>
        /// Naming convention to avoid human name entry duplication as the specification
        /// will presumably need to be manually entered anyway.
        /// </summary>
        /// <param name="strPort">The COM port as a string</param>
        /// <returns></returns>
        public string CreateAutoName(string strPort)
        {
            // For example, a parent displayed as "Node1" and "COM2" give "Node1.COM2". Requires
            // parent to be set.
            return parent.DisplayName + '.' + strPort;
        }
    }
}
