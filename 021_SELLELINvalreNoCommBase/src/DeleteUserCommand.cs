/*
 * A command that deletes one user by name. The name travels in XML as the Username attribute and
 * is appended to the user resource path to form the request URL. Every client is notified, and
 * only callers holding the ADMIN permission may run it.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.valreNo.CommBase
{
    public class DeleteUserCommand : Command
    {
        public string Username;

        public DeleteUserCommand(string username)
        {
            Username = username;
        }

        public DeleteUserCommand(IXmlElement elem)
            : base(elem)
        {
            Username = elem.GetAttribute("Username");
        }

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public override string URL
        {
            // For Username "operator" this yields /runtime/core/user/operator; the name is
            // appended as it stands.
            get { return "/runtime/core/user/" + Username; }
        }

        public override int HTTPMethod
        {
            get { return 4; }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteUserCommand");
            elem.SetAttribute("Username", Username);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, SELLELIN.valreNo.CommBase.Security.Permission.ADMIN.Name);
        }
    }
}
