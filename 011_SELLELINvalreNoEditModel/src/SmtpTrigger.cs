/*
 * Holds the settings of a mailbox-polling trigger and moves them between an XML element and its
 * fields. The XML constructor reads host, port, credentials, delays and subject prefix from
 * attributes, and Export writes the same attribute names onto the element the base class builds,
 * so the two must stay in step. CopySettings copies every field from another trigger of this type,
 * and IsSchemaTypeCompatible accepts binary, ASCII, XML and JSON schemas.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Security.Cryptography;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;


namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// Trigger configuration for - checks an SMTP mailbox for new email to 
	/// forward to an adapter.
	/// </summary>
	public class SmtpTrigger : Trigger
	{
		protected string host;
		/// <summary>
		/// These defaults apply only to the parent-only constructor; the XML constructor overwrites
		/// every field.
		/// </summary>
		protected int pollDelay = 15000;
		protected int reconnectDelay = 15000;

		protected int port = 110;
		private string username;
		private string password = "";
		private string subjectPrefix;

		public SmtpTrigger(Adapter parent)
			: base(parent)
		{
		}
		public SmtpTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory)
			: base(parent, elem, factory)
		{
			host = elem.GetAttribute("Host");
			// GetAttribute returns an empty string for a missing attribute, so Int32.Parse throws
			// FormatException when Port, PollDelay or ReconnectDelay is absent.
			port = Int32.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
			username = elem.GetAttribute("Username");
			// The stored attribute is decoded by Util.PasswordFromBase64, the counterpart of the
			// PasswordToBase64 call in Export.
			password = Util.PasswordFromBase64(elem.GetAttribute("Password"));
			pollDelay = Int32.Parse(elem.GetAttribute("PollDelay"), CultureInfo.InvariantCulture);
			reconnectDelay = Int32.Parse(elem.GetAttribute("ReconnectDelay"), CultureInfo.InvariantCulture);
			subjectPrefix = elem.GetAttribute("SubjectPrefix");
		}

		public override AdapterType GetAdapterType()
		{
			return AdapterType.Application;
		}

		public int PollDelay
		{
			get { return pollDelay; }
			set { pollDelay = value; }
		}

		public int ReconnectDelay
		{
			get { return reconnectDelay; }
			set { reconnectDelay = value; }
		}

		public string Host
		{
			get { return host; }
			set { host = value; }
		}

		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public string SubjectPrefix
		{
			get { return subjectPrefix; }
			set { subjectPrefix = value; }
		}

		public override string GetTriggerType()
		{
			return "SmtpTrigger";
		}

		public override XmlElement Export(string elemName, XmlDocument doc)
		{
			XmlElement SmtpTriggerElem = base.Export(elemName, doc);
			SmtpTriggerElem.SetAttribute("Type", "SmtpTrigger");
			SmtpTriggerElem.SetAttribute("Host", host);
			// Numbers are written with the invariant culture so the constructor's invariant
			// Int32.Parse reads them back under any locale.
			SmtpTriggerElem.SetAttribute("Port", port.ToString(CultureInfo.InvariantCulture.NumberFormat));
			SmtpTriggerElem.SetAttribute("Username", username);
			SmtpTriggerElem.SetAttribute("Password", Util.PasswordToBase64(password));
			SmtpTriggerElem.SetAttribute("PollDelay", pollDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
			SmtpTriggerElem.SetAttribute("ReconnectDelay", reconnectDelay.ToString(CultureInfo.InvariantCulture.NumberFormat));
			SmtpTriggerElem.SetAttribute("SubjectPrefix", subjectPrefix);
			return SmtpTriggerElem;
		}

		public override void CopySettings(Trigger t)
		{
			base.CopySettings(t);
			// t must be an SmtpTrigger: otherwise the as-cast yields null and the field copies
			// below throw NullReferenceException.
			SmtpTrigger sourceTrigger = t as SmtpTrigger;
			host = sourceTrigger.host;
			port = sourceTrigger.port;
			username = sourceTrigger.username;
			password = sourceTrigger.password;
			pollDelay = sourceTrigger.pollDelay;
			reconnectDelay = sourceTrigger.reconnectDelay;
			subjectPrefix = sourceTrigger.subjectPrefix;
		}

		public override bool IsSchemaTypeCompatible(SchemaType schemaType)
		{
			switch (schemaType)
			{
				case SchemaType.Binary:
				case SchemaType.ASCII:
				case SchemaType.XML:
				case SchemaType.JSON:
					return true;
				default:
					return false;
			}
		}

	}
}
