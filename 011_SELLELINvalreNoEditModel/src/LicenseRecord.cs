using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// LicenseRecord class describes the users who have accepted each license. This extra information is
	/// sent to onboard licensing so that we can track the users who have accepted the licenses.
	/// </summary>
	public class LicenseRecord : SELLELIN.valreNo.EditModel.EvriRoUtils.IXMLExportable
	{
		/// <summary>
		/// This is the file path the record is read from and written to; it is built once, when the
		/// type is first used.
		/// </summary>
		public static readonly string LICENSE_RECORD_PATH = Util.MakePath("licrecord.xml");
		
		/// <summary>
		/// AcceptedLicenses is the mapping of feature to user name who accepted the license.
		/// </summary>
		public Dictionary<string, string> AcceptedLicenses = new Dictionary<string, string>();
		
		public LicenseRecord() { }
		
		#region Load/save
		public LicenseRecord(XmlElement elem)
		{
			XmlNodeList licenses = elem.SelectNodes("License");
			
			if (licenses != null) {
				foreach (XmlElement licElem in licenses) {
					// With duplicate License names in the file, the last element wins; a missing
					// attribute is read as an empty string.
					AcceptedLicenses[licElem.GetAttribute("Name")] = licElem.GetAttribute("AcceptingUser");
				}
			}
		}
		
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement recElem = doc.CreateElement("LicenseRecord");
			
			foreach (string feat in AcceptedLicenses.Keys) {
				XmlElement licElem = doc.CreateElement("License");
				licElem.SetAttribute("Name", feat);
				licElem.SetAttribute("AcceptingUser", AcceptedLicenses[feat]);
				recElem.AppendChild(licElem);
			}
			return recElem;
		}
		
		/// <summary>
		/// This is a process-wide shared record, and nothing shown sets it, so it may be null.
		/// </summary>
		public static LicenseRecord Instance;
		
		#endregion
	}
}
