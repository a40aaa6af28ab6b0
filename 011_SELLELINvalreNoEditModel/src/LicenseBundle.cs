using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel 
{
	/// <summary>
	/// LicenseBundle class describes LicenseInfo material stored in the module onboard, that allows SELLELIN
	/// to ensure the licenses installed in SELLELIN directory match licenses agreed on.
	/// </summary>
	public class LicenseBundle : IXMLExportable
	{
		/// <summary>
		/// LicenseInfo and ModulePublicKey are written into the XML in Export, so a null here fails
		/// when the bundle is saved.
		/// </summary>
		public LicenseInfo LicenseInfo;
		
		/// <summary>
		/// ModuleKey is the public key, which refers to the private key on the module.
		/// SELLELIN key is used to verify the entire license bundle, and the module key is used to verify the license itself.
		/// </summary>
		public string ModulePublicKey;

		public LicenseBundle(LicenseInfo info, string modPublicKey)
		{
			LicenseInfo = info;
			ModulePublicKey = modPublicKey;
		}
		#region Loading and saving
		public LicenseBundle(XmlElement elem)
		{
			// The module key is read as a CDATA text node, matching the CDATA section written by
			// Export; plain text content would fail the cast.
			XmlCDataSection moduleKeyCDataElem = (XmlCDataSection) elem.SelectSingleNode("ModuleKey/text()");
			ModulePublicKey = moduleKeyCDataElem.Value;
			LicenseInfo = new LicenseInfo((XmlElement)elem.SelectSingleNode("LicenseInfo"));
		}
		
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement bundleElem = doc.CreateElement("LicenseBundle");
			
			// LicenseInfo is written before ModuleKey, and the loader finds both by element name,
			// so the order is not needed for reading.
			bundleElem.AppendChild(LicenseInfo.Export(doc));
			XmlElement moduleKeyElem = doc.CreateElement("ModuleKey");
			moduleKeyElem.AppendChild(doc.CreateCDataSection(ModulePublicKey));
			bundleElem.AppendChild(moduleKeyElem);
			return bundleElem;
		}
		
		public static LicenseBundle Load(string filename, RSACryptoServiceProvider sellelinKey)
		{
			// A public-only key cannot decrypt, so this fails early with a clear message rather
			// than inside Util.DecryptXML.
			if(sellelinKey.PublicOnly) { throw new Exception("Can't load license bundle - key missing");}
			using (FileStream s = new FileStream(filename, FileMode.Open)) {
				// The decrypted document's first child is taken as the LicenseBundle element, so
				// nothing such as an XML declaration may come before it.
				return new LicenseBundle((XmlElement)Util.DecryptXML(s, sellelinKey).FirstChild);
			}
		}
		
		/// <summary>
		/// The same key that Load decrypts with must be used here, and Load needs it to include the
		/// private part.
		/// </summary>
		public void Save(string filename, RSACryptoServiceProvider sellelinKey)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(Export(doc));
			
			//Don't sign the bundle for the module, so that the module can just parse the user agreement part of the file directly
			byte[] encrypted = Util.EncryptXML(doc, sellelinKey);
			// FileMode.Create truncates an existing file, so a failure while writing leaves no
			// earlier bundle behind.
			using (FileStream s = new FileStream(filename, FileMode.Create)) {
				s.Write(encrypted, 0, encrypted.Length);
			}
		}
		#endregion
		
		/// <summary>
		/// Compare options in the onboard license bundle to that expected by the current version of the editor.
		/// This means the opened module is not licensed properly.
		/// </summary>
		/// <returns>true if the options are identical, false if any differences</returns>
		public bool CompareOnBoardLicenseToCurrentOptions(LicenseInfo info)
		{
			// This used to check options against the named modules to make sure that requirements were met,
			// but now all of that is encoded into the module by the SELLELIN "license server" service.
			// As a result we now just check that the options match.
			
			// Time based licensing has recently been added. Therefore I will have to check expiration days and time.
			// I think for now, we want to return false if the object's license info's expiration days or time
			//	are not equal to the current object license info's' expiration days and time.
			
			if (info.ExpirationDays != LicenseInfo.ExpirationDays || info.ExpirationTime != LicenseInfo.ExpirationTime) {
				// Expiry is compared before the options, so two bundles with the same options but
				// different expiry never match.
				return false;
			}
			
			foreach (string key in info.Options.Keys) {
				//If at least one license info option does not have a match, return false.
				if (!LicenseInfo.Options.ContainsKey(key)) {
					return false;
				}
				//If the value for one license info option is different, return false.
				if (LicenseInfo.Options[key] != info.Options[key]) {
					return false;
				}
			}
			// The second pass catches options present only in the onboard license, which the first
			// pass over info cannot see.
			foreach (string key in LicenseInfo.Options.Keys) {
				//If at least one current module license info option does not have a match, return false.
				if (!info.Options.ContainsKey(key)) {
					return false;
				}
				//If the value for one current module license info option is different, return false.
				if (LicenseInfo.Options[key] != info.Options[key]) {
					return false;
				}
			}
			// If all options match and the expiration day and time match, return true.
			return true;
		}
	}
}
