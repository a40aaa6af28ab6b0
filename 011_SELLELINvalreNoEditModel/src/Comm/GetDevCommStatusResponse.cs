/*
 * Returns a device's communication status as an unsigned number with status Success, serialised as
 * a DeviceStatus attribute in invariant digits.
 */
using System;
using System.Xml;
using System.Linq;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Command response carrying the communication status of a device.
    /// </summary>
    public class GetDevCommStatusResponse : CommandResponse
    {
        private uint deviceStatus;

        public uint DeviceStatus
        {
            get { return this.deviceStatus; }
        }

        public GetDevCommStatusResponse(int cmdId, uint deviceStatus) :
            base(cmdId, CommandStatus.Success)
        {
            this.deviceStatus = deviceStatus;
        }

        /// <summary>
        /// Construct from xml
        /// </summary>
        public GetDevCommStatusResponse(XmlElement elem) :
            base(elem)
        {
            // The TryParse result is ignored, so a missing, negative or non-numeric DeviceStatus,
            // or one above 4294967295, reads as 0. That is indistinguishable from a real status of
            // 0.
            UInt32.TryParse(elem.GetAttribute("DeviceStatus"), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out deviceStatus);
  
        }

        /// <summary>
        /// Export the command in XML form
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetDevCommStatusResponse");
            elem.SetAttribute("DeviceStatus", this.deviceStatus.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }
    }
}
