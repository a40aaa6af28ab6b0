using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Summary description for GetEndpointStatusCommand.
    /// </summary>
    public class GetEndpointStatusCommand : Command
    {
        #region Members
        /// <summary>
        /// Holds an XPath that selects the endpoint; an empty string means no EndpointPath
        /// attribute was present when read from XML.
        /// </summary>
        string endpointPath;        
        #endregion

        #region Properties 
        /// <summary>
        /// The path of the endpoint. This value is the XPath of the endpoint. 
        /// If the command's Xml tree contains Endpoint elements, only the 
        /// information about these endpoints would be returned.
        /// </summary>
        public string EndpointPath        
        {
            get { return endpointPath; }
        }
        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Stores the path exactly as given; null is not checked here.
        /// </summary>
        public GetEndpointStatusCommand(string endpointPath)
            : base()
        {
            this.endpointPath = endpointPath;
        }

        /// <summary>
        /// Initializes a new instance of the GetEndpointStatusCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetEndpointStatusCommand(XmlElement elem)
            : base(elem)
        {            
            // GetAttribute yields an empty string, never null, when the attribute is missing.
            this.endpointPath = elem.GetAttribute("EndpointPath");
        }
        #endregion //Constructors

        #region Methods
        /// <summary>
        /// The "Type" value has to match the class name for the command to be read back as this
        /// type.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetEndpointStatusCommand");
            elem.SetAttribute("EndpointPath", this.endpointPath);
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
            // This implementation always answers with Failure and returns no endpoint status.
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }
        #endregion //Methods
    }
}
