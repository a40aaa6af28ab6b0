/*
 * Reports a device's identity to the client with status GotDeviceID. It holds a DeviceInfo,
 * computer name, workgroup, two version strings, a list of driver versions, serial and Ethernet
 * port counts and a rotary switch value. Export writes the scalars as attributes, each driver
 * version as its own Driver child and the DeviceInfo as a child element; the XML constructor reads
 * each from the same place. The numeric values tolerate absence on read, so an element without
 * RotarySwitchValue still loads. Ethernet1PortShouldBeDisabled derives its answer from the rotary
 * switch value alone.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Command response for when a client requested device ID.
    /// </summary>
    public class GetDeviceIDResponse : CommandResponse
    {
        private DeviceInfo info;
        private uint numberOfSerialPorts;
        private uint numberOfEthernetPorts;
        private string computerName;
        private string bfVersion;
        public string YFVersion;
        /// <summary>
        /// Starts empty for the XML constructor to fill; both direct constructors replace it with
        /// the caller's list.
        /// </summary>
        public IList<string> DriverVersions = new List<string>();
        public string Workgroup;
        private uint rotarySwitchValue;

        public DeviceInfo DeviceID
        {
            get { return this.info; }
        }

        public uint NumberOfSerialPorts
        {
            get
            {
                return this.numberOfSerialPorts;
            }
        }

        public uint NumberOfEthernetPorts
        {
            get
            {
                return this.numberOfEthernetPorts;
            }
        }

        public string ComputerName
        {
            get
            {
                return this.computerName;
            }
        }

        public string BFVersion
        {
            get
            {
                return this.bfVersion;
            }
        }

        public uint RotarySwitchValue
        {
            get
            {
                return this.rotarySwitchValue;
            }
        }

        /// <summary>
        /// Same as the longer overload, but rotarySwitchValue is fixed at 0, which makes
        /// Ethernet1PortShouldBeDisabled return false.
        /// </summary>
        public GetDeviceIDResponse(int cmdId, DeviceInfo devInfo, string computerName, string bfVersion, string yfVersion, IList<string> driverVersions, string workgroup, uint numberOfSerialPorts, uint numberOfEthernetPorts) :
            base(cmdId, CommandStatus.GotDeviceID)
        {
            this.info = devInfo;
            this.computerName = computerName;
            this.bfVersion = bfVersion;
            this.YFVersion = yfVersion;
            this.DriverVersions = driverVersions;
            this.Workgroup = workgroup;
            this.numberOfSerialPorts = numberOfSerialPorts;
            this.numberOfEthernetPorts = numberOfEthernetPorts;
            this.rotarySwitchValue = 0;
        }

         public GetDeviceIDResponse(int cmdId, DeviceInfo devInfo, string computerName, string bfVersion, string yfVersion, IList<string> driverVersions, string workgroup, uint numberOfSerialPorts, uint numberOfEthernetPorts, uint rotarySwitchValue) :
            base(cmdId, CommandStatus.GotDeviceID)
        {
            this.info = devInfo;
            this.computerName = computerName;
            this.bfVersion = bfVersion;
            this.YFVersion = yfVersion;
            this.DriverVersions = driverVersions;
            this.Workgroup = workgroup;
            this.numberOfSerialPorts = numberOfSerialPorts;
            this.numberOfEthernetPorts = numberOfEthernetPorts;
            this.rotarySwitchValue = rotarySwitchValue;
        }
       
        /// <summary>
        /// Construct from xml
        /// </summary>
        public GetDeviceIDResponse(XmlElement elem) :
            base(elem)
        {
            this.computerName = elem.GetAttribute("ComputerName");
            this.Workgroup = elem.GetAttribute("Workgroup");
            this.bfVersion = elem.GetAttribute("BFVersion");
            this.YFVersion = elem.GetAttribute("YFVersion");
            // Driver children are read in document order, so the versions keep the order Export
            // wrote them; with no Driver elements the list stays empty.
            foreach (XmlElement driverElem in elem.SelectNodes("Driver"))
            {
                this.DriverVersions.Add(driverElem.GetAttribute("Version"));
            }
            // The as-cast passes null to DeviceInfo when the element has no DeviceInfo child.
            this.info = new DeviceInfo(elem.SelectSingleNode("DeviceInfo") as XmlElement);
            // Each count uses TryParse with its result ignored, so a missing or malformed
            // attribute leaves the value 0. For RotarySwitchValue that matches what the shorter
            // constructor sets.
            UInt32.TryParse(elem.GetAttribute("NumberOfSerialPorts"), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out this.numberOfSerialPorts);
            UInt32.TryParse(elem.GetAttribute("NumberOfEthernetPorts"), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out this.numberOfEthernetPorts);
            UInt32.TryParse(elem.GetAttribute("RotarySwitchValue"), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out this.rotarySwitchValue);
        }

        /// <summary>
        /// Export the command in XML form
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetDeviceIDResponse");
            elem.SetAttribute("ComputerName", this.computerName);
            elem.SetAttribute("Workgroup", this.Workgroup);
            elem.SetAttribute("BFVersion", this.bfVersion);
            elem.SetAttribute("YFVersion", this.YFVersion);
            foreach(string driverVersion in this.DriverVersions)
            {
                XmlElement driverVersionElem = doc.CreateElement("Driver");
                driverVersionElem.SetAttribute("Version", driverVersion);
                elem.AppendChild(driverVersionElem);
            }
            elem.AppendChild(this.info.Export(doc));
            // Counts are written with invariant digits to match the invariant parsing on read.
            elem.SetAttribute("NumberOfSerialPorts", this.numberOfSerialPorts.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("NumberOfEthernetPorts", this.numberOfEthernetPorts.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("RotarySwitchValue", this.rotarySwitchValue.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public bool Ethernet1PortShouldBeDisabled()
        {
            // Inclusive range check: 1 or 596 gives true, 597 gives false, and 0, the value when
            // unset, gives false.
            if (RotarySwitchValue >= 1 && RotarySwitchValue <= 596)
            {
                return true;
            }
            return false;
        }
    }

}
