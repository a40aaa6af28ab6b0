/*
 * Describes removing a named role from a named user. It sets NotifyAllClients to true, and only
 * users holding ADMIN pass CheckPermissions.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class RemoveRoleCommand : Command
    {
        /// <summary>
        /// The user losing the role, separate from the username passed to CheckPermissions, which
        /// is the caller.
        /// </summary>
        public string Username;
        public string Rolename;

        public override bool NotifyAllClients 
        { 
            get 
            {
                return true;
            }
        }

        public RemoveRoleCommand(string username, string rolename)
        {
            Username = username;
            Rolename = rolename;
        }

        public RemoveRoleCommand(XmlElement elem) : base(elem)
        {
            Username = elem.GetAttribute("Username");
            // Missing attributes give empty strings.
            Rolename = elem.GetAttribute("Rolename");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RemoveRoleCommand");
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("Rolename", Rolename);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
