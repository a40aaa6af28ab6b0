/*
 * Bundles an endpoint status and an SFQ status into one reply, and converts both to and from child
 * elements of the response's XML element.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Summary description for GetEndpointStatusResponse.
    /// </summary>
    public class GetEndpointStatusResponse : CommandResponse
    {
        public EndpointStatus EndpointStatus;
        public SFQStatus SFQStatus;

        /// <summary>
        /// The status code is GotEndpointStatus rather than Success.
        /// </summary>
        public GetEndpointStatusResponse(int cmdId, EndpointStatus endptStatus, SFQStatus sfqStatus)
            : base(cmdId, CommandStatus.GotEndpointStatus)
        {
            this.EndpointStatus = endptStatus;
            this.SFQStatus = sfqStatus;
        }

        public GetEndpointStatusResponse(XmlElement elem)
            : base(elem)
        {
            // Each child is found by its element name directly under this response, so the order
            // in which Export appends them does not matter when reading.
            this.EndpointStatus = new EndpointStatus((XmlElement)elem.SelectSingleNode("EndpointStatus"));
            this.SFQStatus = new SFQStatus((XmlElement)elem.SelectSingleNode("SFQStatus"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetEndpointStatusResponse");
            elem.AppendChild(this.EndpointStatus.Export(doc));
            elem.AppendChild(this.SFQStatus.Export(doc));
            return elem;
        }
    }
}
