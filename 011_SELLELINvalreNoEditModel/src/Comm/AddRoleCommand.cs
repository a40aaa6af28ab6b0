/*
 * Pairs a username with a role name, written to and read from the Username and Rolename
 * attributes. Only ADMIN holders pass the check.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class AddRoleCommand : Command
	{
        public string Username;
        public string Rolename;

        public AddRoleCommand(string username, string rolename)
        {
            this.Username = username;
            this.Rolename = rolename;
        }

        /// <summary>
        /// A missing attribute reads as an empty string rather than null.
        /// </summary>
        public AddRoleCommand(XmlElement elem) : base(elem)
        {
            this.Username = elem.GetAttribute("Username");
            this.Rolename = elem.GetAttribute("Rolename");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AddRoleCommand");

            elem.SetAttribute("Username", Username);
            elem.SetAttribute("Rolename", Rolename);

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

		/// <summary>
		/// Returns true for every instance, whatever its field values.
		/// </summary>
		public override bool NotifyAllClients
		{
			get { return true; }
		}
	}
}
