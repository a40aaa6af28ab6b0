using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using System.Web.Script.Serialization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This class is used to change the state of an valreNo module.
    /// </summary>
    public class SetModeCommand : Command
    {
        private ConfigBase.Mode mode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mode">Mode to set the AEE module</param>
        public SetModeCommand(ConfigBase.Mode mode)
        {
            this.mode = mode;
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public SetModeCommand(IXmlElement elem)
            : base(elem)
        {
            // The Mode attribute must match an enum name exactly, or parsing throws.
            mode = (ConfigBase.Mode)Enum.Parse(typeof(ConfigBase.Mode), elem.GetAttribute("Mode"));
        }

        /// <summary>
        /// Every mode except Running maps to stop, Suspended included.
        /// </summary>
        public override string URL
        {
            get 
            { 
                if (mode == ConfigBase.Mode.Running)
                {
                    return "/runtime/core/system/start";
                }
                else
                {
                    return "/runtime/core/system/stop";
                }

            }
        }

        public override int HTTPMethod
        {
            get { return 1; }
        }

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        /// <summary>
        /// After success the startup state file is saved, so the new mode is used on the next
        /// start.
        /// </summary>
        public override bool SaveStartStates
        {
            get { return true; }
        }

        public override bool ExportLogConfig
        {
            get { return true; }
        }

        public ConfigBase.Mode Mode
        {
            get { return this.mode; }
        }


        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SetModeCommand");
            elem.SetAttribute("Mode", mode.ToString());
            return elem;
        }

        /// <summary>
        /// This method is used to see if this command can be executed by the specified user
        /// </summary>
        /// <param name="username">Name of the user to authenticate</param>
        /// <param name="provider">Provider that could test credentials for validity and permissions</param>
        /// <param name="cfg">Configuration that might be interrogated to check permissions</param>
        /// <returns>true if the command can be executed</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.RUN.Name);
        }

        /// <summary>
        /// This method is used to execute a command on a subsystem.
        /// </summary>
        /// <param name="username">Name of the user executing the command</param>
        /// <param name="cfg">Configuration with which the command executes</param>
        /// <returns>Success if the command executed properly</returns>	
        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            cfg.State = this.mode;

            // Suspended changes only the live state, so a restart goes back to the last running or
            // halted mode.
            if (mode != ConfigBase.Mode.Suspended)
            {
                // Save the new startup state, so that if the system restarts, it will use the most recent state, not the
                // state from the configuration files.
                cfg.StartupState = this.mode;
            }


            AuditLog(username + " changed module mode to " + mode.ToString());

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
