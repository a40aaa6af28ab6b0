/*
 * Command that takes a user out of a role. The request URL is built from both names, e.g. role
 * "ops" and user "jo" give "/runtime/core/group/ops/user/jo". Export and the XML constructor
 * round-trip the two names as attributes. Running it requires ADMIN permission, and all clients
 * are notified.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Security
{
    public class RemoveRoleCommand : Command
    {
        public string Username;
        public string Rolename;

        override public bool NotifyAllClients { get { return true; } }
        override public string URL { get { return "/runtime/core/group/" + Rolename + "/user/" + Username; } }
        /// <summary>
        /// Fixed HTTP method code; the same code goes into every request this command builds.
        /// </summary>
        override public int HTTPMethod { get { return 4; } }

        public RemoveRoleCommand(string username, string rolename)
            : base()
        {
            Username = username;
            Rolename = rolename;
        }

        public RemoveRoleCommand(IXmlElement elem)
            : base(elem)
        {
            Username = elem.GetAttribute("Username");
            Rolename = elem.GetAttribute("Rolename");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RemoveRoleCommand");
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("Rolename", Rolename);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
