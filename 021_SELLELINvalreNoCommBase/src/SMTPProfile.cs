/*
 * Holds one named SMTP server profile: host, port, credentials, and from, to and CC addresses.
 * Each setter calls OnPropertyChanged only when the value actually changes. The XML constructor
 * and Export read and write the same attributes, with the password passed through CBUtil's Base64
 * helpers. CopySettings overwrites an existing instance with every field of another, name
 * included.
 */
using SELLELIN.Tools;
using System;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase
{
	public class SMTPProfile : ConfigObject
	{
		private string smtpHost = "";
		public string SMTPHost
		{
			get
			{
				return smtpHost;
			}
			set
			{
				// Comparing first means that assigning the same host again raises no notification;
				// every other setter follows the same rule.
				if (value != smtpHost)
				{
					smtpHost = value;
					OnPropertyChanged("SMTPHost");
				}
			}
		}

		/// <summary>
		/// Defaults to 25, the standard SMTP port.
		/// </summary>
		private int smtpPort = 25;

		public int SMTPPort
		{
			get
			{
				return smtpPort;
			}
			set
			{
				if (value != smtpPort)
				{
					smtpPort = value;
					OnPropertyChanged("SMTPPort");
				}
			}
		}


		private string smtpUsername = "";
		public string SMTPUsername
		{
			get
			{
				return smtpUsername;
			}
			set
			{
				if (value != smtpUsername)
				{
					smtpUsername = value;
					OnPropertyChanged("SMTPUsername");
				}
			}
		}


		private string smtpPassword = "";
		public string SMTPPassword
		{
			get
			{
				return smtpPassword;
			}
			set
			{
				if (value != smtpPassword)
				{
					smtpPassword = value;
					OnPropertyChanged("SMTPPassword");
				}
			}
		}

		private string smtpFromAddr = "";
		public string SMTPFromAddr
		{
			get
			{
				return smtpFromAddr;
			}
			set
			{
				if (value != smtpFromAddr)
				{
					smtpFromAddr = value;
					OnPropertyChanged("SMTPFromAddr");
				}
			}
		}

		private string smtpToAddr = "";
		public string SMTPToAddr
		{
			get
			{
				return smtpToAddr;
			}
			set
			{
				if (value != smtpToAddr)
				{
					smtpToAddr = value;
					OnPropertyChanged("SMTPToAddr");
				}
			}
		}


		private string smtpCCAddr = "";
		public string SMTPCCAddr
		{
			get
			{
				return smtpCCAddr;
			}
			set
			{
				if (value != smtpCCAddr)
				{
					smtpCCAddr = value;
					OnPropertyChanged("SMTPCCAddr");
				}
			}
		}

		#region Public methods
		public SMTPProfile()
		{
		}

		public SMTPProfile(string name)
		{
			this.Name = name;
		}

		public SMTPProfile(IXmlElement elem)
			:base(elem)
		{
			SMTPHost = elem.GetAttribute("SMTPHost");
			// Int32.Parse throws on an empty or non-numeric value, so SMTPPort must be present in
			// the XML. Using the invariant culture matches Export's formatting.
			SMTPPort = Int32.Parse(elem.GetAttribute("SMTPPort"), CultureInfo.InvariantCulture);
			
			SMTPUsername = elem.GetAttribute("SMTPUsername");
			// This reverses the PasswordToBase64 call that Export uses.
			SMTPPassword = CBUtil.PasswordFromBase64(elem.GetAttribute("SMTPPassword"));

			SMTPFromAddr = elem.GetAttribute("SMTPFromAddr");
			SMTPCCAddr = elem.GetAttribute("SMTPCCAddr");
			SMTPToAddr = elem.GetAttribute("SMTPToAddr");
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement e = base.Export("SMTPProfile", doc);
			
			e.SetAttribute("SMTPHost", SMTPHost);
			e.SetAttribute("SMTPPort", SMTPPort.ToString(CultureInfo.InvariantCulture.NumberFormat));

			e.SetAttribute("SMTPUsername", SMTPUsername);
			e.SetAttribute("SMTPPassword", CBUtil.PasswordToBase64(SMTPPassword));

			e.SetAttribute("SMTPFromAddr", SMTPFromAddr);
			e.SetAttribute("SMTPToAddr", SMTPToAddr);
			e.SetAttribute("SMTPCCAddr", SMTPCCAddr);

			return e;
		}

		/// <summary>
		/// Copies field by field into this same instance, so anything holding a reference to it
		/// sees the new values. Setters call OnPropertyChanged only for the fields that differ.
		/// </summary>
		public void CopySettings(SMTPProfile other)
		{
			this.Name = other.Name;
			this.SMTPHost = other.SMTPHost;
			this.SMTPPort = other.SMTPPort;

			this.SMTPUsername = other.SMTPUsername;
			this.SMTPPassword = other.SMTPPassword;

			this.SMTPFromAddr = other.SMTPFromAddr;
			this.SMTPToAddr = other.SMTPToAddr;
			this.SMTPCCAddr = other.SMTPCCAddr;
		}
		#endregion

	}
}
