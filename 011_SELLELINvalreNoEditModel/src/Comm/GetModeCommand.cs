using System;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets the valreNo Server's operating mode.
    /// </summary>
    public class GetModeCommand : Command
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the GetModeCommand class.
        /// </summary>
        public GetModeCommand()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GetModeCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetModeCommand(System.Xml.XmlElement elem)
            : base(elem)
        {
        }
        #endregion  //Constructors

        #region Methods
        /// <summary>
        /// The operating mode can be requested before any login has taken place.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only the type name is added, since the command carries no data.
        /// </summary>
        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetModeCommand");            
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
            // This implementation always answers with Failure and returns no mode.
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }
        #endregion  //Methods
    }
}
