using System;
using System.Xml;
using log4net;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets the security DB.
    /// </summary>
    public class GetSecurityDBCommand : Command
    {
        /// <summary>
        /// Initializes a new instance of the GetSecurityDBCommand class.
        /// </summary>
        public GetSecurityDBCommand()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GetSecurityDBCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetSecurityDBCommand(XmlElement elem)
            : base(elem)
        {
        }

        /// <summary>
        /// Only the type name is added, since the command carries no data.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSecurityDBCommand");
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
            // Unlike the other read commands, this one requires the ADMIN permission.
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
