using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using log4net;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Gets device information.
    /// </summary>
    public class GetDevInfoCommand : Command
    {        
        /// <summary>
        /// Written to and read from the "DevicePath" attribute, so a command read back from XML
        /// holds an empty string rather than null when the attribute is absent.
        /// </summary>
        string devicePath;

        /// <summary>
        /// The path of the device.
        /// </summary>
        public string DevicePath
        {
            get { return devicePath; }
        }

        /// <summary>
        /// Gets a value indicating whether this command can be executed even 
        /// if no login has been performed.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            // Device details can be requested before any login has taken place.
            get { return true; }
        }

        /// <summary>
        /// Initializes a new instance of the GetDevInfoCommand class.
        /// </summary>
        /// <param name="devicePath">the device path</param>
        public GetDevInfoCommand(string devicePath)
            : base()
        {
            this.devicePath = devicePath;
        }

        /// <summary>
        /// Initializes a new instance of the GetDevInfoCommand class using the specified XmlElement object.
        /// </summary>
        /// <param name="elem">the XmlElement object</param>
        public GetDevInfoCommand(XmlElement elem)
            : base(elem)
        {    
            // GetAttribute yields an empty string, never null, when the attribute is missing.
            this.devicePath = elem.GetAttribute("DevicePath");
        }

        /// <summary>
        /// Adds the type name and the device path on top of what the base class writes; the "Type"
        /// value has to match the class name for the reply to be read back as this command.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetDevInfoCommand");
            elem.SetAttribute("DevicePath", devicePath);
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
            // This implementation always answers with Failure and returns no device details.
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);            
        }
    }
}
