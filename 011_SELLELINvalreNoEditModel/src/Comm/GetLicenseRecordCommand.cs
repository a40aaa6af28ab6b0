using System;
using System.Xml;
using log4net;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets a particular license record.
    /// </summary>
    public class GetLicenseRecordCommand : Command
    {        
        /// <summary>
        /// Initializes a new instance of the GetLicenseRecordCommand class.
        /// </summary>
        public GetLicenseRecordCommand()
            : base()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the GetLicenseRecordCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetLicenseRecordCommand(XmlElement elem)
            : base(elem)
        {            
        }

        /// <summary>
        /// The command carries no data, so only the type name is added.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetLicenseRecordCommand");            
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
            // Replies with the shared LicenseRecord.Instance, not a per-user record, and always
            // with status GotLicenseRecord.
            return new GetLicenseRecordResponse(this.CmdId, LicenseRecord.Instance);
        }
    }
}
