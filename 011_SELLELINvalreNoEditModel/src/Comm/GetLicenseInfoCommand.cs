using System;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Get basic information about the server and device licenses.
    /// </summary>
    public class GetLicenseInfoCommand : Command
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GetLicenseInfoCommand class.
        /// </summary>
        public GetLicenseInfoCommand()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GetLicenseInfoCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetLicenseInfoCommand(System.Xml.XmlElement elem)
            : base(elem)
        {
        }
        #endregion  //Constructors

        #region Methods

        /// <summary>
        /// The "Type" value has to match the class name; it differs from the file name, which reads
        /// GetLicenseRecordInfo.
        /// </summary>
        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetLicenseInfoCommand");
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
            // Every user is allowed to run this command. Execute is not overridden, so the base
            // class behaviour applies.
            return true;
        }

        #endregion  //Methods
    }
}
