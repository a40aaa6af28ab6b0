/*
 * Holds the connection settings of one named FTP destination as a ConfigObject. Each setter raises
 * a property-changed notification, but only when the new value differs from the stored one. The
 * XML constructor and Export map each property to an attribute of the same name. Both pass the
 * password through Util's Base64 helpers, in opposite directions. CopySettings copies every field
 * from another profile through the setters, name included.
 */
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class FTPProfile : ConfigObject
    {
        private string host;
        /// <summary>
        /// Defaults are port 21, an empty password and the folder "/"; host and user start null.
        /// </summary>
        private int port = 21;
        private string user;
        private string password = "";
        private string folder = "/";

        public string Host
        {
            get { return this.host; }
            set
            {
                // String != compares text, so assigning equal text raises no notification.
                if (this.host != value)
                {
                    this.host = value;
                    this.OnPropertyChanged("Host");
                }
            }
        }

        public int Port
        {
            get { return this.port; }
            set
            {
                if (this.port != value)
                {
                    this.port = value;
                    this.OnPropertyChanged("Port");
                }
            }
        }

        public string User
        {
            get { return this.user; }
            set
            {
                if (this.user != value)
                {
                    this.user = value;
                    this.OnPropertyChanged("User");
                }
            }
        }

        public string Password
        {
            get { return this.password; }
            set
            {
                if (this.password != value)
                {
                    this.password = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }

        public string Folder
        {
            get { return this.folder; }
            set
            {
                if (this.folder != value)
                {
                    this.folder = value;
                    this.OnPropertyChanged("Folder");
                }
            }
        }

        public FTPProfile()
            : base()
        {
        }

        public FTPProfile(string name)
            : base()
        {
            this.Name = name;
        }

        /// <summary>
        /// Missing attributes read as empty strings. Port is the exception: an empty or non-numeric
        /// value makes int.Parse throw a FormatException.
        /// </summary>
        public FTPProfile(System.Xml.XmlElement elem)
            : base(elem)
        {
            this.Host = elem.GetAttribute("Host");
            this.Port = int.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
            this.User = elem.GetAttribute("User");
            // The attribute holds the Base64 form written by Export, and it is decoded back into
            // the plain password here.
            this.Password = Util.PasswordFromBase64(elem.GetAttribute("Password"));
            this.Folder = elem.GetAttribute("Folder");
        }

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            // The base-class overload creates the element named FTPProfile, and the attributes
            // below are added to it.
            System.Xml.XmlElement elem = this.Export("FTPProfile", doc);

            elem.SetAttribute("Host", this.Host);
            elem.SetAttribute("Port", this.Port.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("User", this.User);
            elem.SetAttribute("Password", Util.PasswordToBase64(this.Password));
            elem.SetAttribute("Folder", this.Folder);

            return elem;
        }

        /// <summary>
        /// Name is copied as well, so afterwards both profiles carry the same name. Each setter
        /// still fires its own change event when its value differs.
        /// </summary>
        public void CopySettings(FTPProfile other)
        {
            this.Name = other.Name;
            this.Host = other.Host;
            this.Port = other.Port;
            this.User = other.User;
            this.Password = other.Password;
            this.Folder = other.Folder;
        }
    }
}
