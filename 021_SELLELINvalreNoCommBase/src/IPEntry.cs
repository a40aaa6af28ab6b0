/*
 * Two small value records for network settings: an address with its subnet mask, and a gateway
 * with an integer metric. Each is written to and read from an XML element named after its class,
 * with one attribute per property. Both compare and hash by their property values, so equal
 * entries match in lists and hash-based collections. Clone returns a memberwise copy, and because
 * the members are strings and an int, the copy shares nothing that can change.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class IPEntry : IXMLExportable, ICloneable
    {
        public string IPAddress
        {
            get;
            set;
        }

        public string SubnetMask
        {
            get;
            set;
        }

        public IPEntry(string ipAddress, string subnetMask)
        {
            this.IPAddress = ipAddress;
            this.SubnetMask = subnetMask;
        }

        public IPEntry(IXmlElement elem)
        {
            this.IPAddress = elem.GetAttribute("IPAddress");
            this.SubnetMask = elem.GetAttribute("SubnetMask");
        }

        #region IXMLExportable Members

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("IPEntry");
            elem.SetAttribute("IPAddress", this.IPAddress);
            elem.SetAttribute("SubnetMask", this.SubnetMask);
            return elem;
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        public override bool Equals(object obj)
        {
            IPEntry e = (IPEntry)obj;
            // String == compares ordinally and is case-sensitive, so two entries are equal only
            // when both texts match exactly.
            return this.IPAddress == e.IPAddress && this.SubnetMask == e.SubnetMask;
        }

        public override int GetHashCode()
        {
            // Adding the two string hashes keeps the hash consistent with Equals, since equal
            // fields give equal hashes.
            return this.IPAddress.GetHashCode() + this.SubnetMask.GetHashCode();
        }
    }

    public class GatewayEntry : IXMLExportable, ICloneable
    {
        public string Gateway
        {
            get;
            set;
        }

        public int Metric
        {
            get;
            set;
        }

        public GatewayEntry(string gateway, int metric)
        {
            this.Gateway = gateway;
            this.Metric = metric;
        }

        public GatewayEntry(IXmlElement elem)
        {
            this.Gateway = elem.GetAttribute("Gateway");
            // The metric is parsed with the invariant culture, matching Export's invariant
            // formatting, so "10" round-trips whatever the thread culture. A non-numeric value
            // makes int.Parse throw.
            this.Metric = int.Parse(elem.GetAttribute("Metric"), System.Globalization.CultureInfo.InvariantCulture);
        }

        #region IXMLExportable Members

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("GatewayEntry");
            elem.SetAttribute("Gateway", this.Gateway);
            elem.SetAttribute("Metric", this.Metric.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        public override bool Equals(object obj)
        {
            GatewayEntry e = (GatewayEntry)obj;
            // Both the gateway text and the metric must match. The same gateway with metrics 1 and
            // 2 gives two unequal entries.
            return this.Gateway == e.Gateway && this.Metric == e.Metric;
        }

        public override int GetHashCode()
        {
            // The metric is added directly to the string's hash, so gateway "g" with metric 5
            // hashes to hash("g") + 5. Overflow wraps in the default unchecked context.
            return this.Gateway.GetHashCode() + this.Metric;
        }
    }
}
