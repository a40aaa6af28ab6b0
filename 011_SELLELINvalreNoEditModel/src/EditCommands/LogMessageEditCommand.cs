/*
 * Writes one user-supplied message to the audit log or the system log as a command, without
 * changing the config. DoIt logs the message prefixed by the username. UndoIt logs it with "undid"
 * inserted. LogType and Message round-trip through XML attributes.
 */
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class LogMessageEditCommand : EditCommand
    {
        #region Public Attributes

        public LogType LogType;

        public string Message;

        #endregion

        #region Public Constructors

        public LogMessageEditCommand(int configVersion, LogType logType, string message)
            : base(configVersion)
        {
            LogType = logType;
            Message = message;
        }
        
        public LogMessageEditCommand(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse throws if the LogType attribute is missing or not a member name.
            LogType = 
                (LogType)System.Enum.Parse(typeof(LogType), elem.GetAttribute("LogType"));
            Message = elem.GetAttribute("Message");
        }

        #endregion

        #region Public Functions

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LogMessageEditCommand");
            elem.SetAttribute("LogType", LogType.ToString());
            elem.SetAttribute("Message", Message);
            return elem;
        }

        /// <summary>
        /// Always allows the command, whatever the user or config.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        #endregion

        #region Protected Functions
        
        /// <summary>
        /// With username admin and Message "saved project", AUDIT writes "admin saved project" and
        /// SYSTEM writes "# admin saved project". Any other LogType throws instead of returning a
        /// response.
        /// </summary>
        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            string msg = username + " " + Message;

            switch (LogType)
            {
                case LogType.AUDIT: SysAuditLog(msg); break;
                case LogType.SYSTEM: SystemLog.Info("# " + msg); break;
                default:
                    throw (new System.Exception("Unknown log type: " + LogType.ToString()));
            }
            
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Uses the same targets as DoIt: "admin undid saved project". An unknown type also throws
        /// here.
        /// </summary>
        protected override CommandResponse UndoIt(string username, Config config)
        {
            string msg = username + " undid " + Message;

            switch (LogType)
            {
                case LogType.AUDIT: SysAuditLog(msg); break;
                case LogType.SYSTEM: SystemLog.Info("# " + msg); break;
                default:
                    throw (new System.Exception("Unknown log type: " + LogType.ToString()));
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
