using System;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets initial power mode.
    /// </summary>
    public class GetPowerModeCommand : Command
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GetPowerModeCommand class.
        /// </summary>
        public GetPowerModeCommand()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GetPowerModeCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetPowerModeCommand(System.Xml.XmlElement elem)
            : base(elem)
        {
        }
        #endregion  //Constructors

        #region Methods

        /// <summary>
        /// Only the type name is added, since the command carries no data.
        /// </summary>
        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetPowerModeCommand");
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
