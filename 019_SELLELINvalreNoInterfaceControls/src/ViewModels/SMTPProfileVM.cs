/*
 * Wraps one SmtpProfile for editing; each property reads and writes straight through to the
 * wrapped profile. The constructor registers sync links, the properties that count toward dirty
 * tracking, and per-property validators. The port is edited as text in PortStr, which pushes only
 * parsable values into Port and so into the profile. Construction ends by clearing Dirty, so the
 * initial PortStr setup is not treated as a user edit.
 */
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using System;
using System.Linq;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class SMTPProfileVM : ViewModelBase
    {
        private SmtpProfile m_profile;

        public SMTPProfileVM(SmtpProfile profile)
            : base()
        {
            DataEditBehavior edit = new DataEditBehavior(this);
            SyncBehavior sync = new SyncBehavior(this);
            ValidationBehavior validation = new ValidationBehavior(this);

            this.EditBehavior = edit;
            this.SyncBehavior = sync;
            this.ValidationBehavior = validation;

            // Each RegisterSync pairs a name on the registered profile with a property or action
            // here. SMTPPort gets both an action that refreshes PortStr and a link to Port.
            sync.RegisterSyncObject(profile);
            sync.RegisterSync("SmtpHost", "Host");
            sync.RegisterSync("SMTPPort", (object param) => { PortStr = profile.SmtpPort.ToString(); });
            sync.RegisterSync("SMTPPort", "Port");
            sync.RegisterSync("SMTPUsername", "Username");
            sync.RegisterSync("SMTPPassword", "Password");
            sync.RegisterSync("SMTPUseSslTls", "UseSslTls");
            sync.RegisterSync("SMTPFromAddr", "FromAddr");
            sync.RegisterSync("SMTPToAddr", "ToAddr");
            sync.RegisterSync("SMTPCCAddr", "CCAddr");

            // PortStr is tracked rather than Port, so typing in the port box counts as an edit
            // even when the text does not parse.
            edit.RegisterSignificantProperty("Name");
            edit.RegisterSignificantProperty("Host");
            edit.RegisterSignificantProperty("PortStr");
            edit.RegisterSignificantProperty("Username");
            edit.RegisterSignificantProperty("Password");
            edit.RegisterSignificantProperty("UseSslTls");
            edit.RegisterSignificantProperty("FromAddr");
            edit.RegisterSignificantProperty("ToAddr");
            edit.RegisterSignificantProperty("CCAddr");

            validation.RegisterValidation("Host", ValidateHost);
            validation.RegisterValidation("PortStr", ValidatePort);
            validation.RegisterValidation("FromAddr", ValidateFromAddr);
            validation.RegisterValidation("ToAddr", ValidateToAddr);
            validation.RegisterValidation("CCAddr", ValidateCCAddr);

            // m_profile is assigned before PortStr is first set, because the PortStr setter may
            // reach Port, which reads m_profile.
            m_profile = profile;
            PortStr = m_profile.SmtpPort.ToString();
            EditBehavior.Dirty = false;
        }

        public SmtpProfile Profile
        {
            get { return m_profile; }
        }

        public string Name
        {
            get { return m_profile.Name; }
            set
            {
                if (m_profile.Name != value)
                {
                    m_profile.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Host
        {
            get { return m_profile.SmtpHost; }
            set
            {
                if (m_profile.SmtpHost != value)
                {
                    m_profile.SmtpHost = value;
                    OnPropertyChanged("Host");
                }
            }
        }

        private string m_portStr;
        /// <summary>
        /// Holds the raw port text. Only text that int.TryParse accepts is pushed into Port. For
        /// example, "25x" stays as text for ValidatePort to reject while the profile keeps its last
        /// valid port.
        /// </summary>
        public string PortStr
        {
            get { return m_portStr; }
            set
            {
                if (m_portStr != value)
                {
                    m_portStr = value;
                    OnPropertyChanged("PortStr");

                    int port;
                    if (int.TryParse(m_portStr, out port))
                    {
                        this.Port = port;
                    }
                }
            }
        }

        /// <summary>
        /// Port and PortStr update each other, and each setter's equality check stops the loop.
        /// Example: typing "0587" while the port is 25 sets Port to 587, which rewrites PortStr to
        /// "587". That parses back to 587, equal to Port, so it stops.
        /// </summary>
        public int Port
        {
            get { return m_profile.SmtpPort; }
            set
            {
                if (m_profile.SmtpPort != value)
                {
                    m_profile.SmtpPort = value;
                    OnPropertyChanged("Port");
                    PortStr = value.ToString();
                }
            }
        }

        public string Username
        {
            get { return m_profile.SmtpUsername; }
            set
            {
                if (m_profile.SmtpUsername != value)
                {
                    m_profile.SmtpUsername = value;
                    OnPropertyChanged("Username");
                }
            }
        }

        public string Password
        {
            get { return m_profile.SmtpPassword; }
            set
            {
                if (m_profile.SmtpPassword != value)
                {
                    m_profile.SmtpPassword = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public bool UseSslTls
        {
            get { return m_profile.SmtpUseSslTls; }
            set
            {
                if (m_profile.SmtpUseSslTls != value)
                {
                    m_profile.SmtpUseSslTls = value;
                    OnPropertyChanged("UseSslTls");
                }
            }
        }

        public string FromAddr
        {
            get { return m_profile.SmtpFromAddr; }
            set
            {
                if (m_profile.SmtpFromAddr != value)
                {
                    m_profile.SmtpFromAddr = value;
                    OnPropertyChanged("FromAddr");
                }
            }
        }

        public string ToAddr
        {
            get { return m_profile.SmtpToAddr; }
            set
            {
                if (m_profile.SmtpToAddr != value)
                {
                    m_profile.SmtpToAddr = value;
                    OnPropertyChanged("ToAddr");
                }
            }
        }

        public string CCAddr
        {
            get { return m_profile.SmtpCcAddr; }
            set
            {
                if (m_profile.SmtpCcAddr != value)
                {
                    // An empty CC value is stored as null in the profile, which is what makes the
                    // field optional in ValidateCCAddr.
                    if (StringUtility.IsEmpty(value))
                    {
                        m_profile.SmtpCcAddr = null;
                    }
                    else
                    {
                        m_profile.SmtpCcAddr = value;
                    }

                    OnPropertyChanged("CCAddr");
                }
            }
        }

        private string ValidateHost(ViewModelBase vm)
        {
            if (StringUtility.IsEmpty(this.Host))
            {
                return "Host field is empty. Please enter a host.";
            }

            return null;
        }

        /// <summary>
        /// Accepts any text int.TryParse reads as a positive number. Example: "587" passes, while
        /// "0", "-1" and "abc" each return a message.
        /// </summary>
        private string ValidatePort(ViewModelBase vm)
        {
            int port;
            if (int.TryParse(this.PortStr, out port) == false)
            {
                return "Port field does not contain a number.";
            }

            if (port <= 0)
            {
                return "Port must be greater than 0.";
            }

            return null;
        }

        /// <summary>
        /// From must be exactly one address.
        /// </summary>
        private string ValidateFromAddr(ViewModelBase vm)
        {
            if (StringUtility.IsEmpty(FromAddr))
            {
                return "From Address must be entered.";
            }

            // Separators are checked before the address parse, so a list gets its own message
            // rather than a parse error.
            if (FromAddr.Contains(';') || FromAddr.Contains(','))
            {
                return "Only one address can be entered in the From Address field.";
            }

            if (StringUtility.IsValidEmailAddress(FromAddr) == false)
            {
                return "The From Address field did not parse correctly.";
            }

            return null;
        }

        /// <summary>
        /// To needs at least one address. Several addresses must be comma-separated, and semicolons
        /// are rejected outright.
        /// </summary>
        private string ValidateToAddr(ViewModelBase vm)
        {
            if (StringUtility.IsEmpty(ToAddr))
            {
                return "To Address must be entered.";
            }

            if (ToAddr.Contains(';')) 
            {
                return "Multiple addresses in the To Address field must be separated by commas, not semicolons.";
            }

            if (ToAddr.Split(',').All((string addr) => { return StringUtility.IsValidEmailAddress(addr.Trim()); }) == false)
            {
                return "One or more e-mail addresses in the To Address field did not parse correctly.";
            }

            return null;
        }

        /// <summary>
        /// Same rules as To, except that an empty CC value is accepted.
        /// </summary>
        private string ValidateCCAddr(ViewModelBase vm)
        {
            if (StringUtility.IsEmpty(CCAddr))
            {
                return null;
            }

            if (CCAddr.Contains(';'))
            {
                return "Multiple addresses in the CC Addresses field must be separated by commas, not semicolons.";
            }

            if (CCAddr.Split(',').All((string addr) => { return StringUtility.IsValidEmailAddress(addr.Trim()); }) == false)
            {
                return "One or more e-mail addresses in the CC Addresses field did not parse correctly.";
            }

            return null;
        }
    }
}
