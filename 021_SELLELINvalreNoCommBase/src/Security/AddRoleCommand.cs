/*
 * Command adding a user to a role by sending an HTTP PUT whose JSON body names the user. Only
 * ADMIN users may run it, and it asks that all clients be notified.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Security
{
    public class AddRoleCommand:Command
    {
        public string Username;
        public string Rolename;

        public override bool NotifyAllClients { get { return true; } }
        /// <summary>
        /// Built from Rolename on each read; for example, Rolename operators gives
        /// /runtime/core/group/operators/user. The inherited setter still stores a value, but this
        /// getter ignores it.
        /// </summary>
        public override string URL
        {
            get
            {
                return "/runtime/core/group/" + Rolename + "/user";
            }
        }
        public override int HTTPMethod
        {
            get
            {
                return HTTPPUTMethod;
            }
        }
        /// <summary>
        /// For Username op1 the body is {"name":"op1"}.
        /// </summary>
        public override string HTTPPutData
        {
            get
            {
                // A quote or backslash in the user name is escaped.
                return "{\"name\":\"" + CreateFTPProfileCommand.JsonEscape(Username) + "\"}";
            }
        }

        public AddRoleCommand(string username, string rolename)
        {
            Username = username;
            Rolename = rolename;
        }

        /// <summary>
        /// Reads back the same attribute names that Export writes.
        /// </summary>
        public AddRoleCommand(IXmlElement elem):base(elem)
        {
            Username = elem.GetAttribute("Username");
            Rolename = elem.GetAttribute("Rolename");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AddRoleCommand");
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
