/*
 * Carries a username and password for logging in. AllowBeforeLogin is true, so this command is
 * accepted before a login has happened, and CheckPermissions accepts every caller. Execute here
 * only returns a Failure response and checks no credentials.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>Command used to log into valreNo server</summary>
    public class LoginCommand : Command
    {
        /// <summary>
        /// This Username is the account being logged into, separate from the username parameter
        /// that CheckPermissions and Execute receive.
        /// </summary>
        public string Username;
        public string Password;

        /// <summary>
        /// Overridden to true, so this command may be sent before login.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            get 
            { 
                return true; 
            }
        }

        /// <summary>Constructor</summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        public LoginCommand(string username, string password)
        {
            Username = username;
            Password = password;
        }

        /// <summary>Constructor</summary>
        /// <param name="elem">XML element containing the command</param>
        public LoginCommand(XmlElement elem) : base(elem)
        {
            Username = elem.GetAttribute("Username");
            // Missing attributes come back as empty strings, not null.
            Password = elem.GetAttribute("Password");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LoginCommand");
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("Password", Password);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }   
    }
}
