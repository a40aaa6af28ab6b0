/*
 * Carries two certificate lists, user certificates and store certificates, under the RestoredCerts
 * status. Export writes a UserCerts element and a StoreCerts element, each holding one Cert child
 * per certificate. Both are written even when a list is empty, and each Cert serializes itself.
 * The XML constructor reverses this and rebuilds each Cert from its element, so a round trip keeps
 * both lists and their order.
 */
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class RestoreCertsResponse : CommandResponse
	{
		private System.Collections.Generic.IList<Cert> userCertList;
		private System.Collections.Generic.IList<Cert> storeCertList;

		public RestoreCertsResponse(int cmdId, System.Collections.Generic.IList<Cert> userCertList, System.Collections.Generic.IList<Cert> storeCertList) : base(cmdId, CommandStatus.RestoredCerts)
		{
			this.userCertList = userCertList;
			this.storeCertList = storeCertList;
		}

		public System.Collections.Generic.IList<Cert> UserCertList { get { return userCertList; } }
		public System.Collections.Generic.IList<Cert> StoreCertList { get { return storeCertList; } }

		/// <summary>
		/// A missing UserCerts or StoreCerts element yields an empty list, so both lists are
		/// non-null after reading XML.
		/// </summary>
		public RestoreCertsResponse(XmlElement elem) : base(elem)
		{
			userCertList = new System.Collections.Generic.List<Cert>();
			XmlNode userParentNode = elem.SelectSingleNode("UserCerts");
			if (userParentNode != null)
			{
				foreach (XmlElement certNode in userParentNode.SelectNodes("Cert"))
				{
					userCertList.Add(new Cert(certNode));
				}
			}

			storeCertList = new System.Collections.Generic.List<Cert>();
			XmlNode storeParentNode = elem.SelectSingleNode("StoreCerts");
			if (storeParentNode != null)
			{
				foreach (XmlElement certNode in storeParentNode.SelectNodes("Cert"))
				{
					storeCertList.Add(new Cert(certNode));
				}
			}
		}

		/// <summary>
		/// The parents are appended in a fixed order, UserCerts then StoreCerts; the reader finds
		/// them by name, so the order does not affect reading.
		/// </summary>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "RestoreCertsResponse");

			XmlElement userParentElem = doc.CreateElement("UserCerts");
			foreach (Cert cert in userCertList)
			{
				userParentElem.AppendChild(cert.Export(doc));
			}
			elem.AppendChild(userParentElem);

			XmlElement storeParentElem = doc.CreateElement("StoreCerts");
			foreach (Cert cert in storeCertList)
			{
				storeParentElem.AppendChild(cert.Export(doc));
			}
			elem.AppendChild(storeParentElem);

			return elem;
		}
	}
}
