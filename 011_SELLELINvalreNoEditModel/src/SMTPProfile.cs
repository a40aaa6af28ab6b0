/*
 * Holds the mail server settings of one named SMTP profile as a ConfigObject: host, port, login,
 * sender and recipient addresses, and whether SSL/TLS is used. Each setter raises a
 * property-changed notification only when the value differs. The XML constructor and Export map
 * each property to an attribute of the same name, and the password goes through Util's Base64
 * helpers. CopySettings copies every property from another profile, name included.
 */
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class SMTPProfile : ConfigObject
    {
        private string smtpHost;
        /// <summary>
        /// Defaults are port 25, an empty password and SSL/TLS off; the other string fields start
        /// null.
        /// </summary>
        private int smtpPort = 25;
        private string smtpUsername;
        private string smtpPassword = "";
        private string smtpFromAddr;
        private string smtpToAddr;
        private string smtpCCAddr;
        private bool smtpUseSslTls;

        public string SMTPHost
        {
            get { return this.smtpHost; }
            set
            {
                // String != compares text, so assigning equal text is not treated as a change and
                // no event fires.
                if (value != this.smtpHost)
                {
                    this.smtpHost = value;
                    this.OnPropertyChanged("SMTPHost");
                }
            }
        }

        public int SMTPPort
        {
            get { return this.smtpPort; }
            set
            {
                if (value != this.smtpPort)
                {
                    this.smtpPort = value;
                    this.OnPropertyChanged("SMTPPort");
                }
            }
        }
        public string SMTPUsername
        {
            get { return this.smtpUsername; }
            set
            {
                if (value != this.smtpUsername)
                {
                    this.smtpUsername = value;
                    this.OnPropertyChanged("SMTPUsername");
                }
            }
        }

        public string SMTPPassword
        {
            get { return this.smtpPassword; }
            set
            {
                if (value != this.smtpPassword)
                {
                    this.smtpPassword = value;
                    this.OnPropertyChanged("SMTPPassword");
                }
            }
        }

        public string SMTPFromAddr
        {
            get { return this.smtpFromAddr; }
            set
            {
                if (value != this.smtpFromAddr)
                {
                    this.smtpFromAddr = value;
                    this.OnPropertyChanged("SMTPFromAddr");
                }
            }
        }
        public string SMTPToAddr
        {
            get { return this.smtpToAddr; }
            set
            {
                if (value != this.smtpToAddr)
                {
                    this.smtpToAddr = value;
                    this.OnPropertyChanged("SMTPToAddr");
                }
            }
        }

        public string SMTPCCAddr
        {
            get { return this.smtpCCAddr; }
            set
            {
                if (value != this.smtpCCAddr)
                {
                    this.smtpCCAddr = value;
                    this.OnPropertyChanged("SMTPCCAddr");
                }
            }
        }

        public bool SMTPUseSslTls
        {
            get { return this.smtpUseSslTls; }
            set
            {
                if (value != this.smtpUseSslTls)
                {
                    this.smtpUseSslTls = value;
                    this.OnPropertyChanged("SMTPUseSslTls");
                }
            }
        }

        public SMTPProfile()
            : base()
        {
        }

        public SMTPProfile(string name)
            : base()
        {
            this.Name = name;
        }

        /// <summary>
        /// Missing attributes read as empty strings. SMTPPort must be present and numeric,
        /// otherwise int.Parse throws.
        /// </summary>
        public SMTPProfile(System.Xml.XmlElement elem)
            : base(elem)
        {
            this.SMTPHost = elem.GetAttribute("SMTPHost");
            this.SMTPPort = int.Parse(elem.GetAttribute("SMTPPort"), CultureInfo.InvariantCulture);
            this.SMTPUsername = elem.GetAttribute("SMTPUsername");
            // The stored attribute is the Base64 form written by Export, and it is decoded back
            // into the plain password here.
            this.SMTPPassword = Util.PasswordFromBase64(elem.GetAttribute("SMTPPassword"));
            this.SMTPFromAddr = elem.GetAttribute("SMTPFromAddr");
            // CC is read before To, unlike Export's order, which makes no difference because
            // attributes are looked up by name.
            this.SMTPCCAddr = elem.GetAttribute("SMTPCCAddr");
            this.SMTPToAddr = elem.GetAttribute("SMTPToAddr");
            string smtpUse = elem.GetAttribute("SMTPUseSslTls");
            // A missing or empty attribute counts as false. Otherwise bool.Parse accepts "True" or
            // "False" in any letter case and throws on any other text. For example, Export writes
            // "True", which reads back as true.
            this.SMTPUseSslTls = !string.IsNullOrEmpty(smtpUse) ? bool.Parse(smtpUse) : false;
        }

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            // The base-class overload creates the element named SMTPProfile, and the attributes
            // below are added to it.
            System.Xml.XmlElement elem = this.Export("SMTPProfile", doc);

            elem.SetAttribute("SMTPHost", this.SMTPHost);
            elem.SetAttribute("SMTPPort", this.SMTPPort.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("SMTPUsername", this.SMTPUsername);
            // Only the Base64 form of the password is written to the element.
            elem.SetAttribute("SMTPPassword", Util.PasswordToBase64(this.SMTPPassword));
            elem.SetAttribute("SMTPFromAddr", this.SMTPFromAddr);
            elem.SetAttribute("SMTPToAddr", this.SMTPToAddr);
            elem.SetAttribute("SMTPCCAddr", this.SMTPCCAddr);
            // bool.ToString writes "True" or "False", and both are read back by bool.Parse in the
            // constructor.
            elem.SetAttribute("SMTPUseSslTls", this.SMTPUseSslTls.ToString());

            return elem;
        }

        /// <summary>
        /// Name is copied too. Each property goes through its setter, so every value that changes
        /// raises its own notification.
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
            this.SMTPUseSslTls = other.SMTPUseSslTls;
        }
    }
}
