/*
 * Asks for a login user to be created. The name and password are sent as a JSON body to the user
 * path, and exported and read back as XML attributes. Both values pass through
 * CreateFTPProfileCommand.JsonEscape before going into the body. Only callers with the ADMIN
 * permission may run it, and its result is flagged for notification to all clients.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class CreateUserCommand : Command
    {
        /// <summary>
        /// A user name for login.
        /// </summary>
        public string Username;
        /// <summary>
        /// A user password for login.
        /// </summary>
        public string Password;

        /// <summary>
        /// Indicates whether the command result shall be notified to all clients.
        /// </summary>
        public override bool NotifyAllClients
        {
            get
            {
                return true;
            }
        }

        public override string URL
        {
            get
            {
                return "/runtime/core/user";
            }
        }

        public override int HTTPMethod
        {
            get
            {
                return 3;
            }
        }

        public override string HTTPPutData
        {
            get
            {
                // Username "bob" and Password "pw" give {"name":"bob","password":"pw"}. Each value
                // is escaped on its own before being placed between the quotes.
                return "{\"name\":\"" + CreateFTPProfileCommand.JsonEscape(Username) + "\",\"password\":\"" + CreateFTPProfileCommand.JsonEscape(Password) + "\"}";
            }
        }
        
        /// <summary>
        /// This constructor doesn't chain to base(elem), so it relies on the base class's
        /// parameterless constructor.
        /// </summary>
        public CreateUserCommand(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }

        public CreateUserCommand(IXmlElement elem)
            : base(elem)
        {
            // These read the same two attributes that Export writes, so a command survives a round
            // trip through XML.
            this.Username = elem.GetAttribute("Username");
            this.Password = elem.GetAttribute("Password");
        }

        #region IXMLExportable Members
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateUserCommand");
            elem.SetAttribute("Username", this.Username);
            elem.SetAttribute("Password", this.Password);
            return elem;
        }
        #endregion

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, SELLELIN.valreNo.CommBase.Security.Permission.ADMIN.Name);
        }
    }
}
