/*
 * Carries login over the command protocol. LoginCommand sends a username and password and may be
 * handled before any login has succeeded. LoginResponse returns the username and the set of
 * permissions granted. Both round-trip through XML and set their element's Type attribute to their
 * class name. RTCreateRoleCommand only forwards to CreateRoleCommand's constructors.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
	public class LoginResponse : CommandResponse
	{
		public string Username;
		/// <summary>
		/// The XML constructor fills this default set, while the other constructor replaces it with
		/// the caller's set.
		/// </summary>
		public Set<Permission> Permissions = new Set<Permission>();

		public LoginResponse(int cmdId, string username, Set<Permission> permissions)
			: base(cmdId, CommandResponse.CommandStatus.LoginSuccessful)
		{
			Username = username;
			Permissions = permissions;
		}

		public LoginResponse(IXmlElement elem)
			: base(elem)
		{
			Username = elem.GetAttribute("Username");

			// Each Permission child element written by Export becomes one entry in the set.
			IXmlNodeList nl = elem.SelectNodes("Permission");
			foreach (IXmlElement e in nl)
			{
				Permissions.Add(new Permission(e));
			}
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "LoginResponse");
			elem.SetAttribute("Username", Username);
			foreach (Permission p in Permissions)
			{
				elem.AppendChild(p.Export(doc));
			}
			return elem;
		}
	}

    /// <summary>
    /// Command to login to the server
    /// </summary>
    public class LoginCommand : Command
    {
        public string Username;
        public string Password;

		/// <summary>
		/// Returning true lets this command run before the session is logged in.
		/// </summary>
		public override bool AllowBeforeLogin
		{
			get { return true; }
		}

		public LoginCommand(string username, string password)
			: base()
		{
			Username = username;
			Password = password;
		}

        public LoginCommand(IXmlElement elem)
            : base(elem)
        {
            Username = elem.GetAttribute("Username");
            Password = elem.GetAttribute("Password");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LoginCommand");
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("Password", Password);
            return elem;
        }

        /// <summary>
        /// Grants every caller, whatever the username, provider or configuration.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }

	public class RTCreateRoleCommand : CreateRoleCommand
	{
		public RTCreateRoleCommand(string name, string displayName)
			: base(name, displayName)
		{
		}

		public RTCreateRoleCommand(IXmlElement elem)
			: base(elem)
		{
		}
	}

}
