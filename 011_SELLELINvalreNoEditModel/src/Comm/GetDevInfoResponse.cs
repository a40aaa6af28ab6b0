/*
 * Carries a device's status, serial number, vendor, product type and code, major and minor
 * revision and name as the reply to a device-information request, and converts it to and from an
 * XML element. The field constructor marks the reply as Success. The XML constructor first lets
 * the base class read its own part, then restores each value from the attribute that Export writes
 * under the same name. Every number is written and read with the invariant culture, so the text
 * does not depend on the machine's regional settings.
 */
using System;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetDevInfoCommand
    /// </summary>
    public class GetDevInfoResponse : CommandResponse
    {
        /// <summary>
        /// Seven unsigned values follow, each in a read-only backing field that is set only in a
        /// constructor.
        /// </summary>
        uint devStatus; 
        public uint DevStatus
        {
            get { return devStatus; }
        }

        uint serialNum;
        public uint SerialNum
        {
            get { return serialNum; }
        }

        uint vendorId;
        public uint VendorId
        {
            get { return vendorId; }
        }

        uint productType;
        public uint ProductType
        {
            get { return productType; }
        }

        uint productCode;
        public uint ProductCode
        {
            get { return productCode; }
        }

        uint majorRev;
        public uint MajorRev
        {
            get { return majorRev; }
        }

        uint minorRev;
        public uint MinorRev
        {
            get { return minorRev; }
        }

        string devName;
        public string DevName
        {
            get { return devName; }
        }

        /// <summary>
        /// Initializes a new instance of the GetDevInfoResponse class.
        /// </summary>
        /// <param name="cmdId">the CmdId property of the Command that 
        /// generates this reply</param>
        public GetDevInfoResponse(int cmdId, uint devStatus, uint serialNum, uint vendorId,
            uint productType, uint productCode, uint majorRev, uint minorRev, string devName)
            : base(cmdId, CommandStatus.Success)
        {
            // The base call fixes the status to Success; the values are stored as given, with no
            // range or consistency checks.
            this.devStatus = devStatus;
            this.serialNum = serialNum;
            this.vendorId = vendorId;
            this.productType = productType;
            this.productCode = productCode;
            this.majorRev = majorRev;
            this.minorRev = minorRev;
            this.devName = devName;
        }

        /// <summary>
        /// Initializes a new instance of the GetDevInfoResponse class 
        /// using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetDevInfoResponse(XmlElement elem)
            : base(elem)
        {
            // TryParse leaves a field at 0 when its attribute is missing (GetAttribute then
            // returns an empty string) or is not an unsigned integer. NumberStyles.Integer accepts
            // surrounding spaces and a sign, so " 42 " gives 42, while "-1" or "4294967296" fail
            // and give 0. The return value is ignored, so no error is raised.
            uint.TryParse(elem.GetAttribute("DevStatus"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.devStatus);
            uint.TryParse(elem.GetAttribute("SerialNum"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.serialNum);
            uint.TryParse(elem.GetAttribute("VendorId"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.vendorId);
            uint.TryParse(elem.GetAttribute("ProductType"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.productType);
            uint.TryParse(elem.GetAttribute("ProductCode"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.productCode);
            uint.TryParse(elem.GetAttribute("MajorRev"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.majorRev);
            uint.TryParse(elem.GetAttribute("MinorRev"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out this.minorRev);
            // A missing DevName attribute yields an empty string, not null.
            this.devName = elem.GetAttribute("DevName");
        }

        /// <summary>
        /// The base element comes first, and Type and the device attributes are then added to it;
        /// Type is set to this class's name, following the same pattern as the other commands and
        /// responses.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetDevInfoResponse");
            // Invariant formatting matches the invariant parse in the XML constructor, so a serial
            // number of 1234567 is written as "1234567" and reads back unchanged.
            elem.SetAttribute("DevStatus", this.devStatus.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("SerialNum", this.serialNum.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("VendorId", this.vendorId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ProductType", this.productType.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("ProductCode", this.productCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MajorRev", this.majorRev.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("MinorRev", this.minorRev.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("DevName", this.devName);
            return elem;
        }
    }
}
