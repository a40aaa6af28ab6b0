namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Net;
	using System.Xml;
	using System.IO;
	using log4net;
	using EvriRoUtils;
	using MimeKit;
	using MailKit.Net.Smtp;
	using MailKit;
	using MailKit.Security;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Named mail server profile. Setters raise notifications only on a real change.
    /// </summary>
    public class SmtpProfile : ConfigObject
    {
        private string _smtpHost;
        public string SmtpHost
        {
            get => _smtpHost;
            set
            {
                if (value != _smtpHost)
                {
                    _smtpHost = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _smtpPort = 25;
        public int SmtpPort
        {
            get => _smtpPort;
            set
            {
                if (value != _smtpPort)
                {
                    _smtpPort = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _smtpUsername;
        public string SmtpUsername
        {
            get => _smtpUsername;
            set
            {
                if (value != _smtpUsername)
                {
                    _smtpUsername = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _smtpPassword = "";
        public string SmtpPassword
        {
            get => _smtpPassword;
            set
            {
                if (value != _smtpPassword)
                {
                    _smtpPassword = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _smtpFromAddr;
        public string SmtpFromAddr
        {
            get => _smtpFromAddr;
            set
            {
                if (value != _smtpFromAddr)
                {
                    _smtpFromAddr = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _smtpToAddr;
        public string SmtpToAddr
        {
            get => _smtpToAddr;
            set
            {
                if (value != _smtpToAddr)
                {
                    _smtpToAddr = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _smtpCcAddr;
        public string SmtpCcAddr
        {
            get => _smtpCcAddr;
            set
            {
                if (value != _smtpCcAddr)
                {
                    _smtpCcAddr = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _smtpUseSslTls;
        public bool SmtpUseSslTls
        {
            get => _smtpUseSslTls;
            set
            {
                if (value != _smtpUseSslTls)
                {
                    _smtpUseSslTls = value;
                    OnPropertyChanged();
                }
            }
        }


        public SmtpProfile ( )
		{
		}
		
		public SmtpProfile ( string name )
		{
			this.Name = name;
		}

		public SmtpProfile(XmlElement elem) : base(elem)
		{
			SmtpHost = elem.GetAttribute("SMTPHost");
			SmtpPort = Int32.Parse( elem.GetAttribute("SMTPPort"), System.Globalization.CultureInfo.InvariantCulture );
			SmtpUsername = elem.GetAttribute("SMTPUsername");
			// The password is stored base64-encoded in the XML and is held decoded in memory.
			SmtpPassword = Util.PasswordFromBase64( elem.GetAttribute("SMTPPassword") );
			SmtpFromAddr = elem.GetAttribute("SMTPFromAddr");
			SmtpCcAddr = elem.GetAttribute("SMTPCCAddr");
			SmtpToAddr = elem.GetAttribute("SMTPToAddr");
            string str = elem.GetAttribute("SMTPUseSslTls");

            // Older exports without this attribute default to no TLS. Any other text besides
            // "True" or "False" throws.
            SmtpUseSslTls = !string.IsNullOrEmpty(str) ? bool.Parse(str) : false; 

        }

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement retElem = base.Export("SMTPProfile", doc);

			retElem.SetAttribute("SMTPHost", this.SmtpHost);
			retElem.SetAttribute("SMTPPort", this.SmtpPort.ToString( System.Globalization.CultureInfo.InvariantCulture.NumberFormat ) );
			retElem.SetAttribute("SMTPUsername", this.SmtpUsername);
			retElem.SetAttribute("SMTPPassword", Util.PasswordToBase64( SmtpPassword ) );
			retElem.SetAttribute("SMTPFromAddr", this.SmtpFromAddr);
			retElem.SetAttribute("SMTPToAddr", this.SmtpToAddr);
			retElem.SetAttribute("SMTPCCAddr", this.SmtpCcAddr);
			retElem.SetAttribute("SMTPUseSslTls", this.SmtpUseSslTls.ToString());

			return retElem;
		}

		public void CopySettings(SmtpProfile other) {
            Name = other.Name;
            SmtpHost = other.SmtpHost;
			SmtpPort = other.SmtpPort;
            SmtpUsername = other.SmtpUsername;
            SmtpPassword = other.SmtpPassword;
			SmtpFromAddr = other.SmtpFromAddr;
			SmtpToAddr = other.SmtpToAddr;
			SmtpCcAddr = other.SmtpCcAddr;
			SmtpUseSslTls = other.SmtpUseSslTls;
		}
	}

	/// <summary>
	/// SMTP Settings provide the EvriRo with a method for communicating directly with administrators.
	/// Messages are sent through the SMTP host and port of the profile,
	/// from its from address to its to address, with a copy to its CC address.
	/// </summary>
	public class SMTPSettings : IXMLExportable, System.ICloneable, System.ComponentModel.INotifyPropertyChanged
	{

		private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string propName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
		}

		/// <summary>
		/// Placeholder prefix for every mail subject, shared by all instances because it is static.
		/// </summary>
		public static string ComputerName = "<appliance name>";
		private string profileName; // profile name (if outside config)
		private SmtpProfile profile; // profile (if embedded in config)

		public string ProfileName
		{
			get => profileName;
			set
			{
				if (profileName != value)
				{
					profileName = value;
					OnPropertyChanged();
				}
			}
		}

		public SmtpProfile Profile
		{
			get => profile;
			set
			{
				if (profile != value)
				{
					profile = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Subject that will be prepended to a message 
		/// </summary>
		private string smtpSubject;
		public string SMTPSubject
		{
			get => smtpSubject;
			set
			{
				if (value != smtpSubject)
				{
					smtpSubject = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Message that is pre-pended to the body of any email messages
		/// </summary>
		private string smtpMessagePrefix;
		public string SMTPMessagePrefix
		{
			get => smtpMessagePrefix;
			set
			{
				if (value != smtpMessagePrefix)
				{
					smtpMessagePrefix = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Default constructor.  Creates an empty object.
		/// </summary>
		public SMTPSettings()
		{
			Profile = new SmtpProfile();
		}

		/// <summary>
		/// Construct SMTPSettings that refer to a SMTP profile by its name.
		/// </summary>
		/// <param name="name">The name of the referenced profile.</param>
		public SMTPSettings(string name)
		{
			profileName = name;
		}

		/// <summary>
		/// Construct a SMTPSettings object from an XML element
		/// </summary>
		/// <param name="elem">The element containing the export of a prior SMTPSettings object</param>
		public SMTPSettings(XmlElement elem)
		{
			// An embedded SMTPProfile child takes precedence over ProfileName. If neither is
			// present, the profile attributes are read from this element itself.
			XmlElement e = elem.SelectSingleNode("SMTPProfile") as XmlElement;
			if (e != null)
			{
				Profile = new SmtpProfile(e);
			}
			else if (elem.HasAttribute("ProfileName"))
			{
				this.profileName = elem.GetAttribute("ProfileName");
			}
			else
			{
                Profile = new SmtpProfile(elem);
			}

			SMTPSubject = elem.GetAttribute("SMTPSubject");

			// The cast throws if the prefix text was stored as plain text rather than CDATA.
			XmlCDataSection cdataSect = (XmlCDataSection)elem.SelectSingleNode("SMTPMessagePrefix/text()");
			if (cdataSect != null)
			{
				SMTPMessagePrefix = cdataSect.Value;
			}
		}

		/// <summary>
		/// Returns an XmlElement for this SMTPSettings object.
		/// </summary>
		/// <param name="doc">The XmlDocument that will be the basis for creating the XmlElement</param>
		/// <returns>The XmlElement for this SMTPSettings object</returns>
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement retElem = doc.CreateElement("SMTPSettings");

			// Export writes ProfileName when set, otherwise the embedded profile, never both,
			// which matches the import precedence.
			retElem.SetAttribute("SMTPSubject", SMTPSubject);

			if (!string.IsNullOrEmpty(ProfileName))
			{
				retElem.SetAttribute("ProfileName", this.profileName);
			}
			else if (Profile != null)
			{
				XmlElement profileElem = Profile.Export(doc);
				retElem.AppendChild(profileElem);
			}

			XmlElement msgElem = doc.CreateElement("SMTPMessagePrefix");
			msgElem.AppendChild(doc.CreateCDataSection(SMTPMessagePrefix));
			retElem.AppendChild(msgElem);

			return retElem;
		}

		/// <summary>
		/// Look up profile name, when applicable.
		/// </summary>
		/// <param name="config">The configuration holding the SMTP profiles.</param>
		public void ResolveReferences(Config config)
		{
			if (!string.IsNullOrEmpty(profileName))
			{
				SmtpProfile profile;
				if (config.SMTPProfiles.TryGetValue(profileName, out profile))
				{
					Profile = profile;
				}
				else
				{
					systemLog.Error("SMTP settings referenced a SMTP profile that did not exist: " + this.profileName);
					// A dangling name gets an empty profile so Profile is not null, and sending
					// with it fails and is logged. profileName is kept, so the name is still
					// exported.
					Profile = new SmtpProfile();
				}
			}
		}

		/// <summary>
		/// Change from having a reference to one of the Config's profiles to having a profile local to this object.
		/// </summary>
		public void MakeProfileLocal()
		{
			if (!string.IsNullOrEmpty(profileName))
			{
				// Make a clone of the existing profile to create a new profile local to this object.
				this.profile = (SmtpProfile)this.profile.Clone();

				// An empty profile name indicates to the rest of the routines that it is using an embedded profile
				this.profileName = "";
			}
		}

		/// <summary>
		/// Actually sends a message.
		/// </summary>
		/// <param name="message">The message to send.</param>
		/// <returns>Whether the message was successfully sent.</returns>
		public bool SendMessage(string message)
        {
            return SendMessage2(message, null);
        }

		/// <summary>
		/// Actually sends a message.
		/// </summary>
		/// <param name="filename">The file to send.</param>
		/// <param name="message">The message to send.</param>
		/// <returns>Whether the message was successfully sent.</returns>
		public bool SendAttachment(string filename, string message="")
        {
            return SendMessage2(message, filename);
        }

        private bool SendMessage2(string str, string filename)
        {
            try
            {
                using (var client = new SmtpClient())
                {
                    // When SSL is off and a username is set, STARTTLS is used if the server offers
                    // it, so the credentials are not sent in plain text; otherwise the connection
                    // stays plain text.
                    client.Connect(Profile.SmtpHost, Profile.SmtpPort, Profile.SmtpUseSslTls ? SecureSocketOptions.SslOnConnect : string.IsNullOrEmpty(Profile.SmtpUsername) ? SecureSocketOptions.None : SecureSocketOptions.StartTlsWhenAvailable);
                    // Authentication is skipped when no username is set, even if a password is
                    // present.
                    if (!string.IsNullOrEmpty(Profile.SmtpUsername))
                    {
                        System.Net.ICredentials credentials = new NetworkCredential(Profile.SmtpUsername, Profile.SmtpPassword);
                        client.Authenticate(credentials);
                    }

                    MimeMessage mimeMessage = new MimeMessage();
                    mimeMessage.From.Add(MailboxAddress.Parse(Profile.SmtpFromAddr));
                    // Parse accepts a single address, so a list of several recipients in To or Cc
                    // throws and the send fails.
                    mimeMessage.To.Add(MailboxAddress.Parse(Profile.SmtpToAddr));
                    if (!string.IsNullOrEmpty(Profile.SmtpCcAddr))
                    {
                        mimeMessage.Cc.Add(MailboxAddress.Parse(Profile.SmtpCcAddr));
                    }
                    mimeMessage.Subject = ComputerName + " - " + SMTPSubject;

                    var builder = new BodyBuilder
                    {
                        TextBody = SMTPMessagePrefix + "\n" + str
                    };

                    // The timeout is set after Connect, so it applies to authentication and
                    // sending, not to the connect itself.
                    client.Timeout = 60 * 1000; // timeout in milliseconds
                    
                    FileStream fileStream = null;
                    try
                    {
                        if (filename != null)
                        {
                            fileStream = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            string display_filename = Util.ChangeLogFilenameFormat(filename);

                            builder.Attachments.Add(display_filename, fileStream, ContentType.Parse(new ParserOptions(), "application/octet-stream"));
                        }
                    }
                    finally
                    {
                        // The stream is closed before ToMessageBody and Send run, while the
                        // attachment was added with that stream as its source.
                        if (fileStream != null) fileStream.Close();
                        fileStream?.Dispose();
                    }


                    mimeMessage.Body = builder.ToMessageBody();

                    client.Send(mimeMessage);
                    client.Disconnect(true);
                }

                // Any failure, including a bad address or a missing file, is logged and returns
                // false, so callers never see an exception.
                return true;
            }
            catch (Exception ex)
            {
                systemLog.Error("An error occurred sending the email.", ex);
                return false;
            }
        }

        /// <summary>
        /// Create a copy of all settings.
        /// </summary>
        /// <returns>A deep copy of all but the email profile, which is shared across SMTPSettings in a pass by reference.</returns>
        public object Clone()
		{
			SMTPSettings newSS = (SMTPSettings)this.MemberwiseClone();
			// An embedded profile is deep-copied. A named profile stays shared with the Config and
			// with other settings.
			if (string.IsNullOrEmpty(this.profileName))
			{
				newSS.profile = (SmtpProfile)newSS.profile.Clone();
			}
			return newSS;
        }

    }
}
