/*
 * Wraps one FtpProfile for editing and exposes its fields as bindable properties that write
 * straight through to that object. A SyncBehavior is registered against the profile for its
 * fields. The port is kept both as an int on the profile and as text in PortStr, so invalid text
 * can be shown and validated. The constructor clears Dirty at the end, so setting up PortStr does
 * not count as a user edit.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class FTPProfileVM : ViewModelBase
    {
        private FtpProfile m_profile = null;
        /// <summary>
        /// Holds the port as typed, which may not be numeric; only text that parses is written to
        /// the profile.
        /// </summary>
        private string m_portStr = null;

        public FTPProfileVM(FtpProfile profile)
        {
            DataEditBehavior editBehavior = new DataEditBehavior(this);
            SyncBehavior syncBehavior = new SyncBehavior(this);
            ValidationBehavior validationBehavior = new ValidationBehavior(this);

            EditBehavior = editBehavior;
            SyncBehavior = syncBehavior;
            ValidationBehavior = validationBehavior;

            syncBehavior.RegisterSyncObject(profile);
            syncBehavior.RegisterSync("Host", "Host");
            // Port is registered twice: a callback that refreshes PortStr from the profile, and a
            // name mapping. The callback reads the constructor's profile argument directly.
            syncBehavior.RegisterSync("Port", new Action<object>((param) =>
                {
                    PortStr = profile.Port.ToString();
                }));
            syncBehavior.RegisterSync("Port", "Port");
            syncBehavior.RegisterSync("User", "Username");
            syncBehavior.RegisterSync("Password", "Password");
            syncBehavior.RegisterSync("Folder", "Folder");

            // PortStr, not Port, is the tracked property, so editing the port text alone marks the
            // profile dirty.
            editBehavior.RegisterSignificantProperty("Name");
            editBehavior.RegisterSignificantProperty("Host");
            editBehavior.RegisterSignificantProperty("PortStr");
            editBehavior.RegisterSignificantProperty("Username");
            editBehavior.RegisterSignificantProperty("Password");
            editBehavior.RegisterSignificantProperty("Folder");

            validationBehavior.RegisterValidation("Host", new Func<ViewModelBase, string>(ValidateHost));
            validationBehavior.RegisterValidation("PortStr", new Func<ViewModelBase, string>(ValidatePort));

            m_profile = profile;
            // m_profile must be assigned first, because the PortStr setter can reach the Port
            // setter, which reads m_profile.
            PortStr = m_profile.Port.ToString();
            EditBehavior.Dirty = false;
        }

        public FtpProfile Profile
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
            get { return m_profile.Host; }
            set
            {
                if (m_profile.Host != value)
                {
                    m_profile.Host = value;
                    OnPropertyChanged("Host");
                }
            }
        }

        /// <summary>
        /// Text that does not parse is stored but leaves the profile's port unchanged. Example:
        /// typing 021 while the port is 22 sets Port to 21, whose setter writes 21 back here and
        /// normalizes the text; if the port was already 21, 021 stays as typed. The equality guards
        /// stop the two setters from calling each other forever.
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
                    int i;
                    if (Int32.TryParse(m_portStr, out i))
                    {
                        Port = i;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors every change into PortStr, which keeps the text and the number in step.
        /// </summary>
        public int Port
        {
            get { return m_profile.Port; }
            set
            {
                if (m_profile.Port != value)
                {
                    m_profile.Port = value;
                    OnPropertyChanged("Port");
                    PortStr = value.ToString();
                }
            }
        }

        /// <summary>
        /// Exposes the profile's User field under the name Username.
        /// </summary>
        public string Username
        {
            get { return m_profile.User; }
            set
            {
                if (m_profile.User != value)
                {
                    m_profile.User = value;
                    OnPropertyChanged("Username");
                }
            }
        }

        public string Password
        {
            get { return m_profile.Password; }
            set
            {
                if (m_profile.Password != value)
                {
                    m_profile.Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public string Folder
        {
            get { return m_profile.Folder; }
            set
            {
                if (m_profile.Folder != value)
                {
                    m_profile.Folder = value;
                    OnPropertyChanged("Folder");
                }
            }
        }

        /// <summary>
        /// Host counts as missing when StringUtility.IsEmpty reports it empty.
        /// </summary>
        private string ValidateHost(ViewModelBase vm)
        {
            if (StringUtility.IsEmpty(this.Host))
            {
                return "Host field is empty. Please enter a host.";
            }
            return null;
        }

        /// <summary>
        /// Text that is too large for Int32 fails the parse and is reported as not a number. Zero
        /// and negative values are rejected, and no upper limit is checked.
        /// </summary>
        private string ValidatePort(ViewModelBase vm)
        {
            int port;
            if (!Int32.TryParse(PortStr, out port))
            {
                return "Port field does not contain a number.";
            }

            if (port <= 0)
            {
                return "Port must be greater than 0.";
            }
            return null;
        }
    }
}
