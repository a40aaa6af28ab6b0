/*
 * Answers a successful login with the user's name and the set of permissions granted, using status
 * LoginSuccessful. Each Permission is exported as its own child element, and the XML constructor
 * reads back the children named Permission.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>CommandResponse object used for logging in</summary>
    public class LoginResponse : CommandResponse
    {
        public string Username;
        /// <summary>
        /// The initializer gives the XML constructor a set to add to; the server-side constructor
        /// replaces it with the caller's set.
        /// </summary>
        public Set<Permission> Permissions = new Set<Permission>();

        /// <summary>Constructor</summary>
        /// <param name="username">username</param>
        /// <param name="permissions">permissions of this user</param>
        public LoginResponse(int cmdId, string username, Set<Permission> permissions)
            : base(cmdId, CommandStatus.LoginSuccessful) 
        {
            Username = username;
            Permissions = permissions;
        }

        /// <summary>Constructor</summary>
        /// <param name="elem">XML element containing the response</param>
        public LoginResponse(XmlElement elem) : base(elem)
        {
            Username = elem.GetAttribute("Username");
            // Only direct children named Permission are read back, so the round trip depends on
            // Permission.Export using that element name.
            foreach (XmlElement permElem in elem.SelectNodes("Permission"))
            {
                Permissions.Add(new Permission(permElem));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LoginResponse");
            elem.SetAttribute("Username", Username);
            foreach (Permission perm in Permissions)
            {
                elem.AppendChild(perm.Export(doc));
            }
            return elem;
        }
    }
}
