/*
 * Carries a username and a new password for that user, both written to and read from plain XML
 * attributes. Only ADMIN holders pass the check, and NotifyAllClients reports true.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class ChangePasswordCommand : Command
	{
		public string Username;
		public string NewPassword;

        /// <summary>
        /// Username names the account to change, which need not be the issuing user;
        /// CheckPermissions receives the issuer separately.
        /// </summary>
        public ChangePasswordCommand(string username, string newPassword)
        {
            this.Username = username;
            this.NewPassword = newPassword;
        }

        public ChangePasswordCommand(XmlElement elem) : base(elem)
        {
            this.Username = elem.GetAttribute("Username");
            this.NewPassword = elem.GetAttribute("NewPassword");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ChangePasswordCommand");

            elem.SetAttribute("Username", Username);
            elem.SetAttribute("NewPassword", NewPassword);

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

		public override bool NotifyAllClients
		{
			get { return true; }
		}
	}
}
