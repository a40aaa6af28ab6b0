/*
 * Wraps a ScheduledConnectionInfo as the reply with status GotScheduledConnectionInfo, stored as a
 * nested ScheduledConnectionInfo element.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetScheduledConnectionInfoCommand command.
    /// </summary>
    public class GetScheduledConnectionInfoResponse : CommandResponse
    {
        public ScheduledConnectionInfo Info;

        public GetScheduledConnectionInfoResponse(int cmdId, ScheduledConnectionInfo info)
            : base(cmdId, CommandStatus.GotScheduledConnectionInfo)
        {
            this.Info = info;
        }

        public GetScheduledConnectionInfoResponse(XmlElement elem)
            : base(elem)
        {
            // When no ScheduledConnectionInfo child exists, the as cast yields null instead of
            // throwing, and that null is what the info constructor receives.
            this.Info = new ScheduledConnectionInfo(elem.SelectSingleNode("ScheduledConnectionInfo") as XmlElement);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetScheduledConnectionInfoResponse");
            elem.AppendChild(this.Info.Export(doc));            
            return elem;
        }
    }
}
