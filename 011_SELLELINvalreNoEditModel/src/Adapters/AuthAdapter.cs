/*
 * Adds a username and password to the base adapter; both are loaded from and saved to XML
 * attributes and copied by CopySettings.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Represents an adapter that requires username and password.
    /// </summary>
    public class AuthAdapter : Adapter
    {
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
        public AuthAdapter(Project project)
                : base(project)
        {
        }

        public AuthAdapter(Project project, String name)
                : base(project, name)
        {
        }

        public AuthAdapter(Project project, String name, String host, int port)
                : base(project, name, host, port)
        {
        }

        public AuthAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(project, factory, elem)
        {
            // Username is read as stored, and Password through Util.PasswordFromBase64, the
            // counterpart of the Util.PasswordToBase64 call in Export.
            username = elem.GetAttribute("Username");
            password = Util.PasswordFromBase64(elem.GetAttribute("Password"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            // Both attributes are always written, even when empty.
            elem.SetAttribute("Username", username);
            elem.SetAttribute("Password", Util.PasswordToBase64(password));
            return elem;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);

            // The cast throws InvalidCastException unless the source is an AuthAdapter.
            AuthAdapter addr = (AuthAdapter)adapter;
            this.username = addr.username;
            this.password = addr.password;
        }

        private String username;
        /// <summary>
        /// Password starts as an empty string, username as null.
        /// </summary>
        private String password="";
    }
}
