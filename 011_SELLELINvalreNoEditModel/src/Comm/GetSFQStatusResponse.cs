/*
 * Wraps one SFQStatus as the reply with status GotSFQStatus. Export stores it as a nested
 * SFQStatus element, and the XML constructor rebuilds it from the first such child.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class GetSFQStatusResponse : CommandResponse
    {
        public SFQStatus SFQStatus;

        public GetSFQStatusResponse(int cmdId, SFQStatus status)
            : base(cmdId, CommandStatus.GotSFQStatus)
        {
            this.SFQStatus = status;
        }

        public GetSFQStatusResponse(XmlElement elem)
            : base(elem)
        {
            this.SFQStatus = new SFQStatus((XmlElement)elem.SelectSingleNode("SFQStatus"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSFQStatusResponse");
            // The nested element is created in doc, which allows it to be appended here.
            elem.AppendChild(this.SFQStatus.Export(doc));
            return elem;
        }
    }
}
