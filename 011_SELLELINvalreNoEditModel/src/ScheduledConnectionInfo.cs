/*
 * Carries the current connection method, the owner's vendor id and serial number, and the raw
 * control and status byte blocks. It can be rebuilt from, and saved to, a ScheduledConnectionInfo
 * XML element, where the byte blocks are written as Base64 attributes. The ControlData and
 * StatusData properties decode those bytes into 32-bit integers on first access and then keep the
 * result.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class ScheduledConnectionInfo : IXMLExportable
    {
        public ControlStatus.ControlMethod CurrentConnection;
        public uint OwnerVendorId;
        public uint OwnerSerialNumber;
        /// <summary>
        /// These byte arrays are kept exactly as passed in or decoded. Export writes them back from
        /// here, not from the decoded integer arrays.
        /// </summary>
        private byte[] controlBytes;
        private byte[] statusBytes;
        private int[] controlData;
        private int[] statusData;
        /// <summary>
        /// The integer count is the byte length divided by 4, rounded down, so trailing bytes are
        /// ignored: 10 bytes give 2 integers. Once decoded the array is cached, so a later change
        /// to the bytes is not reflected.
        /// </summary>
        public int[] ControlData
        {
            get
            {
                if (controlData == null)
                {
                    controlData = new int[controlBytes.Length / 4];
                    for (int i = 0; i < controlData.Length; i++)
                    {
                        controlData[i] = Util.Int32FromBytes(controlBytes, i * 4);
                    }
                }
                return controlData;
            }
        }
        /// <summary>
        /// Decoded the same way as ControlData: each 4 bytes starting at i*4 become one integer,
        /// decoded by Util.Int32FromBytes.
        /// </summary>
        public int[] StatusData
        {
            get
            {
                if (statusData == null)
                {
                    statusData = new int[statusBytes.Length / 4];
                    for (int i = 0; i < statusData.Length; i++)
                    {
                        statusData[i] = Util.Int32FromBytes(statusBytes, i * 4);
                    }
                }
                return statusData;
            }
        }

        /// <summary>
        /// The arrays passed in are stored by reference.
        /// </summary>
        public ScheduledConnectionInfo(ControlStatus.ControlMethod method, uint vendorId, uint serNum, byte[] controlData, byte[] statusData)
        {
            CurrentConnection = method;
            OwnerVendorId = vendorId;
            OwnerSerialNumber = serNum;
            this.controlBytes = controlData;
            this.statusBytes = statusData;
        }

        /// <summary>
        /// All five attributes are needed. A missing or malformed one makes Enum.Parse,
        /// UInt32.Parse or the Base64 decoding throw.
        /// </summary>
        public ScheduledConnectionInfo(XmlElement elem)
        {
            CurrentConnection = (ControlStatus.ControlMethod)Enum.Parse(typeof(ControlStatus.ControlMethod), elem.GetAttribute("CurConn"));
            OwnerVendorId = UInt32.Parse(elem.GetAttribute("VendorId"), CultureInfo.InvariantCulture);
            OwnerSerialNumber = UInt32.Parse(elem.GetAttribute("SerNum"), CultureInfo.InvariantCulture);
            controlBytes = Convert.FromBase64String(elem.GetAttribute("ControlData"));
            statusBytes = Convert.FromBase64String(elem.GetAttribute("StatusData"));
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ScheduledConnectionInfo");
            elem.SetAttribute("CurConn", CurrentConnection.ToString());
            elem.SetAttribute("VendorId", OwnerVendorId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("SerNum", OwnerSerialNumber.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ControlData", Convert.ToBase64String(controlBytes));
            elem.SetAttribute("StatusData", Convert.ToBase64String(statusBytes));

            return elem;
        }
    }
}
