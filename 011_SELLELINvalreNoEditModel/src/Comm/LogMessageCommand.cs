/*
 * Lets any client write a line to one of two server logs. LogType and Message travel as
 * attributes. Execute puts the caller's username in front of the message and sends AUDIT entries
 * to SysAuditLog and SYSTEM entries to SystemLog.Info.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class LogMessageCommand : Command
    {
        public LogType LogType;
        public string Message;

        public LogMessageCommand(LogType logType, string message)
        {
            LogType = logType;
            Message = message;
        }

        public LogMessageCommand(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for an empty or unknown
            // name; a numeric string parses even if it matches no defined member, and Execute then
            // reaches its default case.
            LogType = (LogType)Enum.Parse(typeof(LogType), elem.GetAttribute("LogType"));
            Message = elem.GetAttribute("Message");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "LogMessageCommand");
            elem.SetAttribute("LogType", LogType.ToString());
            elem.SetAttribute("Message", Message);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // A user "bob" sending "x" produces "bob x"; the system log receives "# bob x".
            string msg = username + " " + Message;

            switch (LogType)
            {
                case LogType.AUDIT:
                    SysAuditLog(msg);
                    break;
                case LogType.SYSTEM:
                    SystemLog.Info("# " + msg);
                    break;
                default:
                    // Any LogType other than AUDIT or SYSTEM throws, so no Success response is
                    // returned for it.
                    throw new Exception("Unknown log type: " + LogType.ToString());
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
