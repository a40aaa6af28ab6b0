/*
 * Carries a diagnostic event type and an optional text message, tagged with a CmdId given by the
 * caller.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class BFDiagnosticEvent : Command
    {
        public BFDiagnosticEventType Type;
        public string Message;

        public BFDiagnosticEvent(int cmdId, BFDiagnosticEventType type)
        {
            this.CmdId = cmdId;
            this.Type = type;
        }

        /// <summary>
        /// Text messages always get the Output event type; the other constructor leaves Message
        /// null.
        /// </summary>
        public BFDiagnosticEvent(int cmdId, string message)
        {
            this.CmdId = cmdId;
            this.Type = BFDiagnosticEventType.Output;
            this.Message = message;
        }

        public BFDiagnosticEvent(XmlElement elem) : base(elem)
        {
            // The event type travels in EventType because the Type attribute already holds the
            // class name that Export writes.
            this.Type = (BFDiagnosticEventType)Enum.Parse(typeof(BFDiagnosticEventType), elem.GetAttribute("EventType"));
            this.Message = elem.GetAttribute("Message");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "BFDiagnosticEvent");
            elem.SetAttribute("EventType", this.Type.ToString());
            elem.SetAttribute("Message", this.Message);

            return elem;
        }
    }
}
