/*
 * Carries diagnostic output to the client as an event command, keeping the event kind and text in
 * attributes of its XML element.
 */
using System;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Unsolicited event carrying one output line of a running diagnostic (ping, tracert...), or
    /// its end. CmdId holds the id of the diagnostic it belongs to.
    /// </summary>
    public class RTDiagnosticEvent : Command
    {
        public RTDiagnosticEventType Type;
        public string Message;

        /// <summary>
        /// Message stays null with this constructor.
        /// </summary>
        public RTDiagnosticEvent(int cmdId, RTDiagnosticEventType type)
        {
            this.CmdId = cmdId;
            this.Type = type;
        }

        public RTDiagnosticEvent(int cmdId, string message)
        {
            this.CmdId = cmdId;
            this.Type = RTDiagnosticEventType.Output;
            this.Message = message;
        }

        public RTDiagnosticEvent(IXmlElement elem) : base(elem)
        {
            // EventType holds the enum member name that Export writes; a name not in
            // RTDiagnosticEventType makes Enum.Parse throw.
            this.Type = (RTDiagnosticEventType)Enum.Parse(typeof(RTDiagnosticEventType), elem.GetAttribute("EventType"));
            this.Message = elem.GetAttribute("Message");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RTDiagnosticEvent");
            // The kind goes in EventType because the Type attribute holds the class name.
            elem.SetAttribute("EventType", this.Type.ToString());
            elem.SetAttribute("Message", this.Message);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}
