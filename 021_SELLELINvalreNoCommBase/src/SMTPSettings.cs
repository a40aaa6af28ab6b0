/*
 * Describes one email notification: a subject, a message prefix and an SMTP profile. The profile
 * is either embedded or named by reference into the configuration's shared profile list. Settings
 * read with a ProfileName have no Profile until ResolveReferences looks that name up.
 * MakeProfileLocal and Clone decide whether a profile is shared or owned. SendMessage and
 * SendAttachment build a MailMessage from the profile and send it with SmtpClient; if anything
 * throws, they log the settings with the password blanked and return false.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using log4net;
using System.IO;
using System.ComponentModel;

using SELLELIN.Tools;


namespace SELLELIN.valreNo.CommBase
{
	public class SMTPSettings : IXMLExportable, ICloneable, INotifyPropertyChanged
	{
		#region Fields
		/// <summary>
		/// Put in front of every subject as "&lt;name&gt; - &lt;subject&gt;".
		/// </summary>
		public static string ComputerName = "<appliance name>";

		public event PropertyChangedEventHandler PropertyChanged = null;
		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		private string profileName;
		public string ProfileName
		{
			get
			{
				return profileName;
			}

			set
			{
				if (profileName != value)
				{
					profileName = value;
					OnPropertyChanged("ProfileName");
				}
			}
		}

		private SMTPProfile profile;
		public SMTPProfile Profile
		{
			get
			{
				return profile;
			}

			set
			{
				if (profile != value)
				{
					profile = value;
					OnPropertyChanged("Profile");
				}
			}
		}


		private string smtpSubject;
		public string SMTPSubject
		{
			get
			{
				return smtpSubject;
			}

			set
			{
				if (value != smtpSubject)
				{
					smtpSubject = value;
					OnPropertyChanged("SMTPSubject");
				}
			}
		}

		private string smtpMessagePrefix;
		public string SMTPMessagePrefix
		{
			get
			{
				return smtpMessagePrefix;
			}
			set
			{
				if (value != smtpMessagePrefix)
				{
					smtpMessagePrefix = value;
					OnPropertyChanged("SMTPMessagePrefix");
				}
			}
		}

		#endregion


		#region Public methods
		public SMTPSettings()
		{
			Profile = new SMTPProfile();
		}

		/// <summary>
		/// Only records a reference; Profile stays null until ResolveReferences runs.
		/// </summary>
		public SMTPSettings(string name)
		{
			this.profileName = name;
		}

		public SMTPSettings(IXmlElement elem)
		{
			IXmlElement profElem;

			// Three layouts are accepted: a nested SMTPProfile element, a ProfileName reference,
			// or profile attributes written directly on this element, which is then handed to
			// SMTPProfile's constructor as well.
			profElem = elem.SelectSingleNode("SMTPProfile") as IXmlElement;
			if (profElem != null)
			{
				Profile = new SMTPProfile(profElem);
			}
			else if (elem.HasAttribute("ProfileName"))
			{
				profileName = elem.GetAttribute("ProfileName");
			}
			else
			{
				Profile = new SMTPProfile(elem);
			}

			SMTPSubject = elem.GetAttribute("SMTPSubject");

			// The prefix is read only when its first child node is a CDATA section, which is what
			// Export writes.
			IXmlCDataSection cdata = elem.SelectSingleNode("SMTPMessagePrefix/text()") as IXmlCDataSection;
			if (cdata != null)
				SMTPMessagePrefix = cdata.Value;
		}

		public IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement e = doc.CreateElement("SMTPSettings");
			
			e.SetAttribute("SMTPSubject", SMTPSubject);

			IXmlElement elem;
			// A reference takes precedence over an embedded profile, so a shared profile is
			// written back as its name only.
			if (!String.IsNullOrEmpty(ProfileName))
			{
				e.SetAttribute("ProfileName", profileName);
			}
			else if (Profile != null)
			{
				elem = Profile.Export(doc);
				e.AppendChild(elem);
			}

			IXmlElement prefix = doc.CreateElement("SMTPMessagePrefix");
			prefix.AppendChild(doc.CreateCDataSection(SMTPMessagePrefix));
			e.AppendChild(prefix);

			return e;
		}

		public void ResolveReferences(ConfigBase cfg)
		{
			// If the name is missing from cfg.SMTPProfiles, an empty profile is substituted and
			// profileName is kept, so Export still writes the reference.
			if (!String.IsNullOrEmpty(profileName))
			{
				SMTPProfile p;
				if (cfg.SMTPProfiles.TryGetValue(profileName, out p))
				{
					Profile = p;
				}
				else
				{
					systemLog.Error("SMTP settings referenced a SMTP profile that did not exist: " + profileName);
					Profile = new SMTPProfile();
				}
			}

		}

		/// <summary>
		/// Copies the shared profile and clears the name. After this, edits no longer reach the
		/// global list and Export embeds the copy.
		/// </summary>
		public void MakeProfileLocal()
		{
			if (!String.IsNullOrEmpty(profileName))
			{
				profile = (SMTPProfile)profile.Clone();
				profileName = "";
			}
		}

		public bool SendMessage(string message)
		{
			return SendMessage(message, null);
		}

		public bool SendAttachment(string filename)
		{
			return SendMessage("", filename);
		}

		private bool SendMessage(string message, string filename)
		{
			try
			{
				MailMessage msg = new MailMessage();
				// The address is also used as the display name.
				MailAddress from = new MailAddress(Profile.SMTPFromAddr, Profile.SMTPFromAddr);

				msg.From = from;
				msg.To.Add(Profile.SMTPToAddr);
				if (!String.IsNullOrEmpty(Profile.SMTPCCAddr))
					msg.CC.Add(Profile.SMTPCCAddr);
				msg.Subject = ComputerName + " - " + SMTPSubject;
				msg.Body = SMTPMessagePrefix + '\n' + message;

				SmtpClient client = new SmtpClient(Profile.SMTPHost, Profile.SMTPPort);

				// add a long timeout since logs could be huge
				client.Timeout = 900000;

				if (!String.IsNullOrEmpty(Profile.SMTPUsername))
					client.Credentials = new NetworkCredential(Profile.SMTPUsername, Profile.SMTPPassword);

				FileStream fs = null;
				try
				{
					if (filename != null)
					{
						// FileShare.ReadWrite allows opening a file that another writer still has
						// open, such as an active log.
						fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						string fn = Path.GetFileName(filename);	// strip path if we have one

						// If possible, move the .log part behind the date suffix of the filename
						int dateStr = fn.IndexOf(".log.");
						// Example: "app.log.1" gives index 3, and "app" + ".1" + ".log" yields
						// "app.1.log", so the attachment keeps a .log extension.
						if (dateStr != -1)
							fn = fn.Substring(0, dateStr) + fn.Substring(dateStr + 4) + ".log";

						Attachment ma = new Attachment(fs, fn);
						msg.Attachments.Add(ma);
					}

					client.Send(msg);
				}
				finally
				{
					if (fs != null)
						fs.Close();
				}

				return true;
			}
			catch (Exception ex)
			{
				IXmlDocument doc = new XmlDocumentImpl();
				IXmlElement xml = Export(doc);

				// Only an embedded profile appears in the export, and its password is cleared
				// before the XML is logged.
				IXmlElement profXml = xml.SelectSingleNode("SMTPProfile") as IXmlElement;
				if (profXml != null)
					profXml.SetAttribute("SMTPPassword", "");

				systemLog.Error("Exception while sending email.  Settings: " + xml.OuterXml, ex);
				return false;
			}
		}

		#endregion

		private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

		/// <summary>
		/// MemberwiseClone shares every field. An embedded profile is deep-copied so the two
		/// settings can be edited independently, while a referenced profile stays shared with the
		/// global list.
		/// </summary>
		public object Clone()
		{
			SMTPSettings newSettings = (SMTPSettings)MemberwiseClone();

			// we need profile to be unique so clone it if it is not from the global list
			if (String.IsNullOrEmpty(profileName))
				newSettings.profile = (SMTPProfile)newSettings.profile.Clone();

			return newSettings;
		}
	}
}
