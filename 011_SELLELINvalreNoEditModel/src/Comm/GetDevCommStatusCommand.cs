using System;
using System.Xml;
using System.Linq;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Command to retrieve device status
    /// </summary>
    public class GetDevCommStatusCommand : Command
    {       

        /// <summary>
        /// Set only by the constructors; there is no setter.
        /// </summary>
        private string devicePath;

        public string DevicePath
        {
            get
            {
                return this.devicePath;
            }
        }

        public override bool AllowBeforeLogin
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Names the device whose communication status is requested.
        /// </summary>
        public GetDevCommStatusCommand(string devicePath)
        {
            this.devicePath = devicePath;
        }

        /// <summary>
        /// Construct a command from an XML element
        /// </summary>
        /// <param name="elem">XML element containing the command</param>
        public GetDevCommStatusCommand(XmlElement elem)
            : base(elem)
        {
            // A missing DevicePath attribute gives an empty string, not null.
            this.devicePath = elem.GetAttribute("DevicePath");
        }

        /// <summary>
        /// Export this command to XML
        /// </summary>
        /// <param name="doc">XmlDocument to be used when creating elements.</param>
        /// <returns>XmlElement containing command data</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            // The Type attribute must match the class name that readers use to pick the
            // constructor.
            cmd.SetAttribute("Type", "GetDevCommStatusCommand");
            cmd.SetAttribute("DevicePath", this.devicePath);
            return cmd;
        }


        /// <summary>
        /// Does our security provider allow us to run this command?
        /// </summary>
        /// <param name="username">The user requesting the operation</param>
        /// <param name="provider">Security provider</param>
        /// <param name="config">Current edit model</param>
        /// <returns>True if the command may run</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        /// <summary>
        /// Execute this command and return a response.
        /// </summary>
        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }

}
