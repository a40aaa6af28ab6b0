using System;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Command response for when a client requested a cert from the server.
    /// </summary>
    public class GetCertResponse : CommandResponse
    {
        private Cert cert;

        public Cert Cert
        {
            get { return this.cert; }
        }

        /// <summary>
        /// Status GotCert marks this as a cert-carrying reply rather than a plain response.
        /// </summary>
        public GetCertResponse(int cmdId, Cert cert) :
            base(cmdId, CommandStatus.GotCert)
        {
            this.cert = cert;
        }

        /// <summary>
        /// Construct from xml
        /// </summary>
        public GetCertResponse(XmlElement elem) :
            base(elem)
        {
            // SelectSingleNode takes only the first Cert child. The as-cast gives null when there
            // is none.
            this.cert = new Cert(elem.SelectSingleNode("Cert") as XmlElement);
        }

        /// <summary>
        /// Export the command in XML form
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetCertResponse");
            elem.AppendChild(this.cert.Export(doc));
            return elem;
        }
    }

}
