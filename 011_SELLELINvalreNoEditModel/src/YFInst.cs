/*
 * Holds a host, port and working directory that are loaded from and exported to a YFInst XML
 * element. The working directory can only come from XML.
 */
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class YFInst : EvriRoUtils.IXMLExportable
    {
        private string host;
        private int port;
        private string yfWorkingDir;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string YFWorkingDir
        {
            get { return this.yfWorkingDir; }
        }

        public YFInst(XmlElement elem)
        {
            this.host = elem.GetAttribute("Host");
            // A missing or empty Host stops loading with ConfigException. A missing or non-numeric
            // Port makes int.Parse throw FormatException, while a missing YFWorkingDir becomes an
            // empty string.
            if (this.host.Length == 0)
            {
                throw new ConfigException("Host is required");
            }
            this.port = int.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
            this.yfWorkingDir = elem.GetAttribute("YFWorkingDir");
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement result = doc.CreateElement("YFInst");

            result.SetAttribute("Host", Host);
            // Written with the invariant culture to match the parse in the constructor.
            result.SetAttribute("Port", Port.ToString(CultureInfo.InvariantCulture.NumberFormat));
            result.SetAttribute("YFWorkingDir", this.yfWorkingDir);

            return result;
        }
    }
}
