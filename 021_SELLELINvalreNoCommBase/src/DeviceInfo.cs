/*
 * Holds a device's identity: vendor, device type, product code, revisions, serial number, slot and
 * name strings. It converts that identity to and from a DeviceInfo XML element, writing and
 * reading every number with the invariant culture. The vendor, device type and product code
 * setters recompute AppType whenever vendor equals VENDOR_SELLELIN and type equals TYPE_COMM_APP.
 * As a result AppType is derived state with no setter, and for any other vendor and type pair it
 * keeps its last value.
 */
using System;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	public class DeviceInfo : IXMLExportable
	{
		public const string LINUX = "Linux";
		public const string WINDOWS_7 = "Windows 7";

		public const uint VENDOR_SELLELIN = 0x16;
		public const uint TYPE_COMM_APP = 0x66;
		public const uint PROD_EATM = 0x5f;

		private uint vendorId;
		public uint VendorId
		{
			get { return vendorId; }
			set
			{
				vendorId = value;
				if (vendorId == VENDOR_SELLELIN && DeviceType == TYPE_COMM_APP)
					UpdateAppType();
			}
		}

		private uint deviceType;
		public uint DeviceType
		{
			get { return deviceType; }
			set
			{
				deviceType = value;
				if (VendorId == VENDOR_SELLELIN && deviceType == TYPE_COMM_APP)
					UpdateAppType();
			}
		}

		private uint productCode;
		public uint ProductCode
		{
			get { return productCode; }
			set
			{
				productCode = value;
				if (VendorId == VENDOR_SELLELIN && DeviceType == TYPE_COMM_APP)
					UpdateAppType();
			}
		}

		public uint MajorRev { get; set; }
		public uint MinorRev { get; set; }
		public uint SerialNum { get; set; }
		public uint Slot { get; set; }
		public string Name { get; set; }
		public string BuildStr { get; set; }
		public string PlatformType { get; set; }

		private ApplianceType appType;
		public ApplianceType AppType { get { return appType; } }

		/// <summary>
		/// Maps ProductCode to an appliance type: PROD_EATM gives eATM, 97 gives cATM, and any
		/// other code gives Unknown.
		/// </summary>
		private void UpdateAppType ()
		{
			switch (ProductCode) {
				case PROD_EATM:
					appType = ApplianceType.eATM;
					break;
				case 97:
					appType = ApplianceType.cATM;
					break;
				default:
					appType = ApplianceType.Unknown;
					break;
			}
		}

		/// <summary>
		/// The three identity setters run in order, so with a matching vendor and type AppType is
		/// computed once while ProductCode is still 0 and again with the real code. Example:
		/// VENDOR_SELLELIN, TYPE_COMM_APP and PROD_EATM end as eATM. PlatformType is not set here
		/// and stays null.
		/// </summary>
		public DeviceInfo (uint vendorId, uint deviceType, uint productCode, uint majorRev, uint minorRev, uint serialNum, uint slot, string name, string buildStr)
		{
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

		public DeviceInfo (IXmlElement elem)
		{
			// UInt32.Parse throws on a missing or non-numeric attribute, so a malformed element
			// fails construction. This differs from the port counts in GetDeviceIDResponse, which
			// fall back to 0.
			VendorId = UInt32.Parse(elem.GetAttribute("VendorId"), CultureInfo.InvariantCulture);
			DeviceType = UInt32.Parse(elem.GetAttribute("DeviceType"), CultureInfo.InvariantCulture);
			ProductCode = UInt32.Parse(elem.GetAttribute("ProductCode"), CultureInfo.InvariantCulture);
			MajorRev = UInt32.Parse(elem.GetAttribute("MajorRev"), CultureInfo.InvariantCulture);
			MinorRev = UInt32.Parse(elem.GetAttribute("MinorRev"), CultureInfo.InvariantCulture);
			// Parsed as a signed long and then cast, so a negative value in the XML becomes a large
			// uint instead of failing. Export writes the unsigned form, which also parses back here
			// above the signed 32-bit range.
			SerialNum = (uint) Int64.Parse(elem.GetAttribute("SerialNum"), CultureInfo.InvariantCulture);
			Slot = UInt32.Parse(elem.GetAttribute("Slot"), CultureInfo.InvariantCulture);
			// String attributes are taken as returned, without checks.
			Name = elem.GetAttribute("Name");
			BuildStr = elem.GetAttribute("BuildStr");
			PlatformType = elem.GetAttribute("PlatformType");
		}

		public IXmlElement Export (IXmlDocument doc)
		{
			IXmlElement idElem = doc.CreateElement("DeviceInfo");
			idElem.SetAttribute("VendorId", VendorId.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("DeviceType", DeviceType.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("ProductCode", ProductCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("MajorRev", MajorRev.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("MinorRev", MinorRev.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("SerialNum", SerialNum.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("Slot", Slot.ToString(CultureInfo.InvariantCulture.NumberFormat));
			idElem.SetAttribute("Name", Name);
			idElem.SetAttribute("BuildStr", BuildStr);
			idElem.SetAttribute("PlatformType", PlatformType);
			return idElem;
		}

		public override string ToString ()
		{
			return String.Format("VendorID={0}, DeviceType={1}, ProductCode={2}, Major.MinorRevs={3}.{4}, SerialNum={5}, Slot={6}, Name={7}, BuildStr={8}, PlatformType={9}", VendorId, DeviceType, ProductCode, MajorRev, MinorRev, SerialNum, Slot, Name, BuildStr, PlatformType);
		}
	}
}
