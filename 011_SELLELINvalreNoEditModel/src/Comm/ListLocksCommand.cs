using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// Lists any elements that are currently being edited
    /// </summary>
    public class ListLocksCommand : Command {
        /// <summary>
        /// The username to list locks for, or empty to get all locks.
        /// </summary>
        public string Username;

        /// <summary>
        /// Create a new list locks command.
        /// </summary>
        /// <param name="username">The username to list locks for, or empty to get all locks.</param>
        public ListLocksCommand(string username)
        {
            this.Username = username;
        }

        /// <summary>
        /// Create a ListLocksCommand from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListLocksCommand(XmlElement elem) : base(elem)
        {
            // A missing attribute loads as an empty string, which requests all locks, as
            // documented on the field.
            this.Username = elem.GetAttribute("Username");
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListLocksCommand");
            elem.SetAttribute("Username", this.Username);
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Any user passes; no permission is checked.
            return true;
        }

        //Docs from base class.
        public override CommandResponse Execute(string username, Config config)
        {
            // Always answers Failure with this command's id.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
