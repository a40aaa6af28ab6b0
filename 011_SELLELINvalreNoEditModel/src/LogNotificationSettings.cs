/*
 * Holds a Period, a MaxMessages count and a nested SMTPSettings object, read from and written to a
 * LogNotificationSettings XML element; ResolveReferences and Clone hand their work on to the
 * nested SMTPSettings.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
	public class LogNotificationSettings : IXMLExportable, ICloneable
	{
		public int Period { get; set; }
		public int MaxMessages { get; set; }
		public SMTPSettings SMTPSettings;
		
		public LogNotificationSettings()
		{
			// These defaults apply only to the parameterless constructor; the XML constructor has
			// none.
			Period = 60;
			MaxMessages = 50;
			SMTPSettings = new SMTPSettings();
		}
		
		public LogNotificationSettings(int period, int maxMessages, SMTPSettings smtpSettings)
		{
			Period = period;
			MaxMessages = maxMessages;
			SMTPSettings = smtpSettings;
		}
		
		public LogNotificationSettings(XmlElement elem)
		{
			// Both attributes are required: a missing one yields an empty string and Int32.Parse
			// throws.
			Period = Int32.Parse(elem.GetAttribute("Period"), CultureInfo.InvariantCulture);
			MaxMessages = Int32.Parse(elem.GetAttribute("MaxMessages"), CultureInfo.InvariantCulture);
			// SelectSingleNode returns null when the child is absent, and that null is passed on
			// to the SMTPSettings constructor.
			XmlElement SMTPElem = (XmlElement) elem.SelectSingleNode("SMTPSettings");
			SMTPSettings = new SMTPSettings(SMTPElem);
		}

		public XmlElement Export(XmlDocument doc)
		{
			XmlElement logNotElem = doc.CreateElement("LogNotificationSettings");
			logNotElem.SetAttribute("Period", Period.ToString(CultureInfo.InvariantCulture.NumberFormat));
			logNotElem.SetAttribute("MaxMessages", MaxMessages.ToString(CultureInfo.InvariantCulture.NumberFormat));
			// Export calls SMTPSettings directly, so it needs a non-null SMTPSettings, unlike
			// ResolveReferences and Clone, which check for null.
			logNotElem.AppendChild(SMTPSettings.Export(doc));
			return logNotElem;
		}
		
		public void ResolveReferences(Config config)
		{
			if (SMTPSettings != null) {
				SMTPSettings.ResolveReferences(config);
			}
		}

		public object Clone()
		{
			// The copy gets its own SMTPSettings object, cloned from the original's.
			var newObj = (LogNotificationSettings) this.MemberwiseClone();
			if (SMTPSettings != null) {
				newObj.SMTPSettings = (SMTPSettings) SMTPSettings.Clone();
			}
			return newObj;
		}
	}
}
