/*
 * Holds a named FTP server configuration made of host, port, user, password and folder. Each
 * setter raises a property-change notification only when the value really differs, so bound views
 * refresh without redundant events. The XML constructor mirrors Export: every attribute Export
 * writes is read back, with the port in invariant-culture digits and the password passed through
 * the CBUtil Base64 helpers in both directions. CopySettings overwrites all fields from another
 * profile in place.
 */
using System;
using SELLELIN.Tools;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase
{
	#region FTPProfile

    public class FTPProfile : ConfigObject
	{
        private string host = "";
        /// <summary>
        /// The hostname of the FTP server
        /// </summary>
        public string Host
        {
            get { return host; }
            set
            {
                if (host != value)
                {
                    host = value;
                    OnPropertyChanged("Host");
                }
            }
        }

        /// <summary>
        /// 21 is the standard FTP control port; together with the empty strings and "/" folder it
        /// makes a profile from either plain constructor usable without XML.
        /// </summary>
        private int port = 21;
        /// <summary>
        /// The port number for the FTP server
        /// </summary>
        public int Port
        {
            get { return port; }
            set
            {
                if (port != value)
                {
                    port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        private string user = "";
        /// <summary>
        /// The username used to access the FTP server
        /// </summary>
        public string User
        {
            get { return user; }
            set
            {
                if (user != value)
                {
                    user = value;
                    OnPropertyChanged("User");
                }
            }
        }

        private string password = "";
        /// <summary>
        /// The password to access the FTP server
        /// </summary>
        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        private string folder = "/";
        /// <summary>
        /// The folder to use on the FTP server
        /// </summary>
        public string Folder
        {
            get { return folder; }
            set
            {
                if (folder != value)
                {
                    folder = value;
                    OnPropertyChanged("Folder");
                }
            }
        }

        public FTPProfile()
        {
        }

        public FTPProfile(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Values go through the property setters, so loading raises change notifications;
        /// Int32.Parse throws if Port is absent or not an integer.
        /// </summary>
        public FTPProfile(IXmlElement elem)
            : base(elem)
        {
            Host = elem.GetAttribute("Host");
            Port = Int32.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
            User = elem.GetAttribute("User");
            // Export uses the matching CBUtil.PasswordToBase64, so the two calls must stay paired
            // or a save-and-load round trip changes the stored password.
            Password = CBUtil.PasswordFromBase64(elem.GetAttribute("Password"));
            Folder = elem.GetAttribute("Folder");
        }

        override public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement profileElem = base.Export("FTPProfile", doc);

            profileElem.SetAttribute("Host", Host);
            profileElem.SetAttribute("Port", Port.ToString(CultureInfo.InvariantCulture.NumberFormat));
            profileElem.SetAttribute("User", User);
            profileElem.SetAttribute("Password", CBUtil.PasswordToBase64(Password));
            profileElem.SetAttribute("Folder", Folder);

            return profileElem;
        }

		/// <summary>
		/// Because the setters compare first, only changed properties notify; e.g. copying a
		/// profile that differs only in Port (21 to 2121) raises just "Port" among the five own
		/// properties.
		/// </summary>
		public void CopySettings(FTPProfile other)
		{
			// Copy values in place - nobody can be holding on to a reference to 'this'
			Name = other.Name;
            Host= other.Host;
            Port = other.Port;
            User = other.User;
            Password = other.Password;
            Folder = other.Folder;
		}
	}
	#endregion

}
