using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Requests the status of one queue, selected by name.
    /// </summary>
    public class GetSFQStatusCommand : Command
    {
        string sfqName;
        public string SFQName
        {
            get { return sfqName; }
        }

        public GetSFQStatusCommand(string sfqName)
            : base()
        {
            this.sfqName = sfqName;
        }

        public GetSFQStatusCommand(XmlElement elem)
            : base(elem)
        {
            // GetAttribute yields an empty string when SFQName is absent.
            this.sfqName = elem.GetAttribute("SFQName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSFQStatusCommand");
            elem.SetAttribute("SFQName", this.sfqName);
            return elem;
        }

        /// <summary>
        /// This method has to be overriden by child classes for specifying the 
        /// permissions that are required by the command
        /// </summary>
        /// <param name="username">the name of the user</param>
        /// <param name="provider">the ISecurityProvider instance</param>
        /// <param name="config">the Config object</param>
        /// <returns>true if access is allowed; false otherwise</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Every user is allowed to run this command.
            return true;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="username">the name of the user</param>
        /// <param name="config">the Config object</param>
        /// <returns>a CommandResponse object whose valreNo command status is Failure 
        /// if the command failed; otherwise, the CommandResponse object would 
        /// have information based upon the type of the command.</returns>
        public override CommandResponse Execute(string username, Config config)
        {
            // This implementation always answers with Failure and returns no queue status.
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
