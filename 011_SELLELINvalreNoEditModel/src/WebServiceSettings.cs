/*
 * Holds a web service port that is read from and written to a WebService XML element, where 0
 * means no port was set.
 */
using System;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class WebServiceSettings : EvriRoUtils.IXMLExportable
    {
        public int Port;

        public WebServiceSettings(int port)
        {
            Port = port;
        }

        public WebServiceSettings(XmlElement elem)
        {
            string port = elem.GetAttribute("Port");
            if (!String.IsNullOrEmpty(port))
            {
                Port = int.Parse(port, CultureInfo.InvariantCulture);
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("WebService");
            // A port of 0 is left out, and a missing attribute loads back as 0, so the unset state
            // survives a round trip.
            if (Port != 0)
            {
                elem.SetAttribute("Port", Port.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }

            return elem;
        }
    }
}
