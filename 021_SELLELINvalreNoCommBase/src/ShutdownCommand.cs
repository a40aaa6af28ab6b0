using System;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Shutdown or restart the computer
    /// </summary>
    public class ShutdownCommand : Command
    {
        /// <summary>
        /// Estimated time to execute the command, not including network transport.
        /// </summary>
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Time to wait before attempting to reconnect after sending this command.
        /// </summary>
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(10);

        /// <summary>
        /// true to restart, false to shutdown
        /// </summary>
        public bool Restart;

        /// <summary>
        /// URI to request data from
        /// </summary>
        public override string URL
        {
            get { return "/runtime/appliance/restart"; }
        }

        /// <summary>
        /// The HTTP Method for the command
        /// </summary>
        public override int HTTPMethod
        {
            get { return 1; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="restart">true if the command to restart (vs shutdown)</param>
        public ShutdownCommand(bool restart)
            : base()
        {
            Restart = restart;
        }

        /// <summary>
        /// Constructor from an XML element
        /// </summary>
        /// <param name="elem"></param>
        public ShutdownCommand(IXmlElement elem)
            : base(elem)
        {
            // Parsing throws when the Restart attribute is missing or is not "True"/"False".
            // Export writes it with bool.ToString, so an exported command always reads back.
            Restart = Boolean.Parse(elem.GetAttribute("Restart"));
        }

        /// <summary>
        /// A restart command requires a restart; a shutdown does not.
        /// </summary>
        /// <param name="config">the current configuration</param>
        /// <returns>2 if the command restarts, 0 otherwise</returns>
        public override int WillRequireRestart(ConfigBase config)
        {
            // The value 2 is passed through as the restart requirement for a restart. A shutdown
            // reports 0 because nothing comes back up.
            return Restart ? 2 : 0;
        }

        /// <summary>
        /// Export command to an XML element
        /// </summary>
        /// <param name="doc"></param>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ShutdownCommand");
            elem.SetAttribute("Restart", Restart.ToString());

            return elem;
        }

        /// <summary>
        /// This message can be sent by any system administrator
        /// </summary>
        /// <param name="provider"></param>
        /// <returns>true if the session has permission</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Restart and shutdown both need ADMIN, not EDIT.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }
    }
}
