/*
 * Holds the identity of one hardware module: its family code, slot, vendor, device type, product
 * code, revision, serial number and names. It round-trips that identity through a "Module" XML
 * element. Every numeric attribute except Slot is written as uppercase hex by Export and parsed
 * back as invariant-culture hex by the element constructor. Slot is written and parsed as plain
 * decimal, so an exported element reads back to the same numbers. IsCPU sorts a module by
 * comparing its family code against the family constants.
 */
using System;
using System.Globalization;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class CBModuleInfo : IXMLExportable
    {
        // Module families
        public const int CLX_MODFAM_SLOT_ENET_BRIDGE = 0x01;
        public const int CLX_MODFAM_REM_ENET_BRIDGE = 0x81;
        public const int CLX_MODFAM_LGX_CPU = 0x02;
        public const int CLX_MODFAM_PLC5_CPU = 0x03;
        public const int CLX_MODFAM_SLC5_CPU = 0x04;
        public const int CLX_MODFAM_PLC2_CPU = 0x05;
        public const int CLX_MODFAM_SLOT_DHPLUS_BRIDGE = 0x06;
        public const int CLX_MODFAM_REM_DHPLUS_BRIDGE = 0x86;
        public const int CLX_MODFAM_SLOT_DH485_BRIDGE = 0x07;
        public const int CLX_MODFAM_REM_DH485_BRIDGE = 0x87;
        public const int CLX_MODFAM_SLOT_CNET_BRIDGE = 0x08;
        public const int CLX_MODFAM_REM_CNET_BRIDGE = 0x88;
        public const int CLX_MODFAM_CPLGX_CPU = 0x09;
        public const int CLX_MODFAM_FLXLGX_CPU = 0x0a;
        public const int CLX_MODFAM_ULX_CPU = 0x0c;
        public const int CLX_MODFAM_ULX14_CPU = 0x0d;

        /// <summary>
        /// Public fields are set once by either constructor and are not range-checked there.
        /// </summary>
        public int moduleFamily;
        public int slot;
        public int vendorId;
        public int deviceType;
        public int productCode;
        public int majorRev;
        public int minorRev;
        public int serialNo;
        public string name;
        public string exName;
        public string exDesc;
        public string exGeoLoc;

        public CBModuleInfo(int moduleFamily,
                          int slot,
                          int vendorId,
                          int deviceType,
                          int productCode,
                          int majorRev,
                          int minorRev,
                          int serialNo,
                          string name,
                          string exName,
                          string exDesc,
                          string exGeoLoc)
        {
            this.moduleFamily = moduleFamily;
            this.slot = slot;
            this.vendorId = vendorId;
            this.deviceType = deviceType;
            this.productCode = productCode;
            this.majorRev = majorRev;
            this.minorRev = minorRev;
            this.serialNo = serialNo;
            this.name = name;
            this.exName = exName;
            this.exDesc = exDesc;
            this.exGeoLoc = exGeoLoc;
        }

        public CBModuleInfo(IXmlElement elem)
        {
            // HexNumber accepts bare hex digits only, so "1A" parses to 26, while a "0x1A" string
            // throws FormatException.
            moduleFamily = Int32.Parse(elem.GetAttribute("ModuleFamily"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // Slot alone is parsed as decimal, matching Export's slot.ToString(), so "10" here is
            // slot ten while the same text in a hex field means 16.
            slot = Int32.Parse(elem.GetAttribute("Slot"));
            vendorId = Int32.Parse(elem.GetAttribute("VendorID"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            deviceType = Int32.Parse(elem.GetAttribute("DeviceType"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            productCode = Int32.Parse(elem.GetAttribute("ProductCode"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            majorRev = Int32.Parse(elem.GetAttribute("MajorRev"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            minorRev = Int32.Parse(elem.GetAttribute("MinorRev"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            serialNo = Int32.Parse(elem.GetAttribute("SerialNo"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // String attributes are stored exactly as GetAttribute returns them.
            name = elem.GetAttribute("ModName");
            exName = elem.GetAttribute("ExName");
            exDesc = elem.GetAttribute("ExDescr");
            exGeoLoc = elem.GetAttribute("ExGeoLoc");
        }

        /// <summary>
        /// The attribute names here must stay identical to those the element constructor reads;
        /// note that the exDesc field travels as "ExDescr".
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("Module");

            // "X" gives uppercase hex without prefix or padding, so family 0x0a is written as "A"
            // and reads back as 10.
            elem.SetAttribute("ModuleFamily", moduleFamily.ToString("X"));
            elem.SetAttribute("Slot", slot.ToString());
            elem.SetAttribute("VendorID", vendorId.ToString("X"));
            elem.SetAttribute("DeviceType", deviceType.ToString("X"));
            elem.SetAttribute("ProductCode", productCode.ToString("X"));
            elem.SetAttribute("MajorRev", majorRev.ToString("X"));
            elem.SetAttribute("MinorRev", minorRev.ToString("X"));
            elem.SetAttribute("SerialNo", serialNo.ToString("X"));
            elem.SetAttribute("ModName", name);
            elem.SetAttribute("ExName", exName);
            elem.SetAttribute("ExDescr", exDesc);
            elem.SetAttribute("ExGeoLoc", exGeoLoc);
            return elem;
        }

        /// <summary>
        /// Returns true only for the eight CPU family codes; every bridge family and any unlisted
        /// code, such as 0x0b, gives false.
        /// </summary>
        public bool IsCPU()
        {
            switch (moduleFamily)
            {
                case CLX_MODFAM_LGX_CPU:
                case CLX_MODFAM_PLC5_CPU:
                case CLX_MODFAM_SLC5_CPU:
                case CLX_MODFAM_PLC2_CPU:
                case CLX_MODFAM_CPLGX_CPU:
                case CLX_MODFAM_FLXLGX_CPU:
                case CLX_MODFAM_ULX_CPU:
                case CLX_MODFAM_ULX14_CPU:

                    return true;
                default:
                    return false;
            }
        }
    }
}
