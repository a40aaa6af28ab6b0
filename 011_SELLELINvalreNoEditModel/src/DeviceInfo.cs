/*
 * Holds the identity of one device, built from values or from a DeviceInfo XML element and
 * exported back to the same attributes. AppType is derived rather than stored: each setter of
 * VendorId, DeviceType and ProductCode recomputes it, but only while the vendor is VENDOR_SELLELIN
 * and the type is TYPE_COMM_APP. Outside that pair no setter touches it, so it keeps its last
 * computed value, which is Unknown if it was never computed.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class DeviceInfo : IXMLExportable
    {
        public const uint VENDOR_SELLELIN = 22;
        public const uint TYPE_COMM_APP = 102;
        public const uint PROD_EATM = 95;

        private uint vendorId;
        private uint deviceType;
        private uint productCode;

        private ApplianceType appType;

        public uint VendorId
        {
            get { return vendorId; }
            set 
            {
                vendorId = value;
                // The check reads the other two properties, so whichever of the three is set last
                // with a matching vendor and type decides AppType.
                if (vendorId == VENDOR_SELLELIN && DeviceType == TYPE_COMM_APP)
                {
                    UpdateAppType();
                }       
            }
        }
        public uint DeviceType
        {
            get { return deviceType; }
            set
            {
                deviceType = value;
                if (VendorId == VENDOR_SELLELIN && deviceType == TYPE_COMM_APP)
                {
                    UpdateAppType();
                }           
            }
        }
        public uint ProductCode
        {
            get { return productCode; }
            set
            {
                productCode = value;
                if (VendorId == VENDOR_SELLELIN && DeviceType == TYPE_COMM_APP)
                {
                    UpdateAppType();
                }
            }
        }

        /// <summary>
        /// Only PROD_EATM and 97 are recognised; any other product code gives Unknown.
        /// </summary>
        private void UpdateAppType()
        {
            switch (ProductCode)
            {
                case PROD_EATM:
                    this.appType = ApplianceType.eATM;
                    break;
                case 97:
                    this.appType = ApplianceType.cATM;
                    break;
                default:
                    this.appType = ApplianceType.Unknown;
                    break;
            }
        }

        public uint MajorRev { get; set; }
        public uint MinorRev { get; set; }
        public uint SerialNum { get; set; }
        public uint Slot { get; set; }
        public string Name { get; set; }
        public string BuildStr { get; set; } //ICD6.4 Addition
        public ApplianceType AppType
        {
            get { return appType; }
        }
        
        public DeviceInfo(uint vendorId, uint deviceType, uint productCode, uint majorRev, uint minorRev, uint serialNum, uint slot, string name, string buildStr)
        {
            // Order matters: setting DeviceType runs the update with ProductCode still 0, giving
            // Unknown, and ProductCode then sets the real value.
            VendorId = vendorId;
            DeviceType = deviceType;
            ProductCode = productCode;
            MajorRev = majorRev;
            MinorRev = minorRev;
            SerialNum = serialNum;
            Slot = slot;
            Name = name;
            BuildStr = buildStr;
        }

        public DeviceInfo(XmlElement elem)
        {
            // A missing numeric attribute reaches UInt32.Parse as an empty string and throws;
            // missing Name or BuildStr become empty strings. Going through the setters derives
            // AppType the same way as the other constructor.
            VendorId = UInt32.Parse(elem.GetAttribute("VendorId"), CultureInfo.InvariantCulture);
            DeviceType = UInt32.Parse(elem.GetAttribute("DeviceType"), CultureInfo.InvariantCulture);
            ProductCode = UInt32.Parse(elem.GetAttribute("ProductCode"), CultureInfo.InvariantCulture);
            MajorRev = UInt32.Parse(elem.GetAttribute("MajorRev"), CultureInfo.InvariantCulture);
            MinorRev = UInt32.Parse(elem.GetAttribute("MinorRev"), CultureInfo.InvariantCulture);
            SerialNum = UInt32.Parse(elem.GetAttribute("SerialNum"), CultureInfo.InvariantCulture);
            Slot = UInt32.Parse(elem.GetAttribute("Slot"), CultureInfo.InvariantCulture);
            Name = elem.GetAttribute("Name");
            BuildStr = elem.GetAttribute("BuildStr"); //ICD6.4 Addition
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement deviceInfoElem = doc.CreateElement("DeviceInfo");
            // Invariant formatting matches the invariant parsing in the XML constructor, so an
            // export reads back unchanged.
            deviceInfoElem.SetAttribute("VendorId", VendorId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("DeviceType", DeviceType.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("ProductCode", ProductCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("MajorRev", MajorRev.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("MinorRev", MinorRev.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("SerialNum", SerialNum.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("Slot", Slot.ToString(CultureInfo.InvariantCulture.NumberFormat));
            deviceInfoElem.SetAttribute("Name", Name);
            deviceInfoElem.SetAttribute("BuildStr", BuildStr); //ICD6.4 Addition
            return deviceInfoElem;
        }

        public override string ToString()
        {
            // AppType is left out because it follows from the other fields.
            return String.Format("VendorID={0}, DeviceType={1}, ProductCode={2}, Major.MinorRevs={3}.{4}, SerialNum={5}, Slot={6}, Name={7}, BuildStr={8}", VendorId, DeviceType, ProductCode, MajorRev, MinorRev, SerialNum, Slot, Name, BuildStr);

        }
    }
}
