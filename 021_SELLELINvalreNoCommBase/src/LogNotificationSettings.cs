/*
 * Holds two integer settings, Period and MaxMessages, plus an SMTPSettings object, and round-trips
 * them through a LogNotificationSettings XML element with the SMTP settings as a child. The
 * parameterless constructor defaults to 60 and 50 with new SMTP settings. ResolveReferences and
 * Clone forward to the SMTP settings, so references inside them get resolved and copies don't
 * share them.
 */
using System;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	#region LogNotificationSettings
	public class LogNotificationSettings:IXMLExportable, ICloneable
	{
		public int Period { get; set; }
		public int MaxMessages { get; set; }
		public SMTPSettings SMTPSettings;

		public LogNotificationSettings()
		{
			Period = 60;
			MaxMessages = 50;
			this.SMTPSettings = new SMTPSettings();
		}

		public LogNotificationSettings(int period, int maxMessages, SMTPSettings smtpSettings)
		{
			Period = period;
            MaxMessages = maxMessages;
            this.SMTPSettings = smtpSettings;
		}

		public LogNotificationSettings(IXmlElement elem)
		{
			// Both attributes are required: Int32.Parse throws on a missing or non-numeric value.
			Period = Int32.Parse(elem.GetAttribute("Period"), CultureInfo.InvariantCulture);
			MaxMessages = Int32.Parse(elem.GetAttribute("MaxMessages"), CultureInfo.InvariantCulture);
			
			IXmlElement smtpElem = (IXmlElement)elem.SelectSingleNode("SMTPSettings");
			this.SMTPSettings= new SMTPSettings(smtpElem);
		}

		public IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement definitionElem = doc.CreateElement("LogNotificationSettings");

			definitionElem.SetAttribute("Period", Period.ToString(CultureInfo.InvariantCulture.NumberFormat));
			definitionElem.SetAttribute("MaxMessages", MaxMessages.ToString(CultureInfo.InvariantCulture.NumberFormat));

			// Requires SMTPSettings to be set, unlike ResolveReferences and Clone, which check for
			// null first.
			definitionElem.AppendChild(this.SMTPSettings.Export(doc));

			return definitionElem;
		}

		public void ResolveReferences(ConfigBase cfg)
		{
			if (this.SMTPSettings != null)
			{
				this.SMTPSettings.ResolveReferences(cfg);
			}
		}

		/// <summary>
		/// The clone gets its own copy of the SMTPSettings object.
		/// </summary>
		public object Clone()
		{
			LogNotificationSettings clone = (LogNotificationSettings)this.MemberwiseClone();
			if (this.SMTPSettings != null)
				clone.SMTPSettings = (SMTPSettings)this.SMTPSettings.Clone();
			return clone;
		}
	}
	#endregion

}
