using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets network information.
    /// </summary>
    public class GetNetworkSettingsCommand : Command
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GetNetworkSettingsCommand class.
        /// </summary>
        public GetNetworkSettingsCommand()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GetNetworkSettingsCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetNetworkSettingsCommand(XmlElement elem)
            : base(elem)
        {
        }
        #endregion  //Constructors

        #region Methods

        /// <summary>
        /// Only the type name is added, since the command carries no data.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetNetworkSettingsCommand");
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

        #endregion  //Methods
    }
}
