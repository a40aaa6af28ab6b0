/*
 * Holds one network adapter's settings: DHCP flags, DNS and WINS values, NetBIOS mode, interface
 * metric, and lists of IP entries, gateway entries and DNS servers. Loading from XML accepts both
 * older single-value attributes and newer child elements, while Export writes only the
 * child-element form. Clone and CopySettings both give the copy fresh entries, the first in new
 * lists and the second in the target's existing lists. Equals always compares the scalar settings
 * but compares the lists only when DHCP is off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class NetworkAdapterSettings : IXMLExportable
    {
        /// <summary>
        /// The name can change only through the constructors and CopySettings.
        /// </summary>
        public string Name { get; private set; }
        public string AdapterName;
        public string MACAddress;
        public bool EnableDHCP { get; set; }
        public bool EnableDHCPForDNS { get; set; }
        public string DNSDomain { get; set; }
        public bool DNSRegEnabled { get; set; }
        public bool DNSDomainRegEnabled { get; set; }
        public string WINSPrimaryServer { get; set; }
        public string WINSSecondaryServer { get; set; }
        public NetBIOSTCPSetting NetBT { get; set; }
        public uint InterfaceMetric { get; set; }
        public string AdapterGUID; // used to identify with WMI

        /// <summary>
        /// The lists are ObservableCollection instances typed as IList. Clone gives a copy new
        /// lists, while CopySettings refills the existing ones.
        /// </summary>
        public IList<IPEntry> IPEntries = new ObservableCollection<IPEntry>();
        public IList<GatewayEntry> GatewayEntries = new ObservableCollection<GatewayEntry>();
        public IList<String> DNSSearchPath = new ObservableCollection<String>();
        
        public NetworkAdapterSettings(string name)
        {
            Name = name;
        }

        public NetworkAdapterSettings(IXmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            AdapterName = elem.GetAttribute("AdapterName");
            AdapterGUID = elem.GetAttribute("SettingsId");
            MACAddress = elem.GetAttribute("MACAddress");

            // Boolean.Parse accepts only "True" or "False", in any case, so this attribute must be
            // present and valid or loading throws.
            EnableDHCP = Boolean.Parse(elem.GetAttribute("EnableDHCP"));
            // When EnableDHCPForDNS is absent, it takes the value of EnableDHCP.
            if (elem.HasAttribute("EnableDHCPForDNS"))
                EnableDHCPForDNS = Boolean.Parse(elem.GetAttribute("EnableDHCPForDNS"));
            else
                EnableDHCPForDNS = EnableDHCP;

            // Deprecated (single entry now available)
            String ipAddressStr = elem.GetAttribute("IPAddress");
            String subnetMaskStr = elem.GetAttribute("SubnetMask");
            // A legacy IPAddress becomes the first IP entry, ahead of any IPEntry children added
            // later.
            if (!String.IsNullOrEmpty(ipAddressStr))
            {
                IPEntries.Add(new IPEntry(ipAddressStr, subnetMaskStr));
            }

            // Deprecated
            String gatewayStr = elem.GetAttribute("Gateway");
            if (!String.IsNullOrEmpty(gatewayStr))
            {
                // A legacy gateway becomes one GatewayEntry, built with a second argument of 1.
                GatewayEntries.Add(new GatewayEntry(gatewayStr, 1));
            }

            DNSDomain = elem.GetAttribute("DNSDomain");
            WINSPrimaryServer = elem.GetAttribute("WINSPrimaryServer");
            WINSSecondaryServer = elem.GetAttribute("WINSSecondaryServer");
            String netBTStr = elem.GetAttribute("NetBT");
            // NetBT is set only when the attribute is present; otherwise it keeps the enum
            // default, EnableViaDHCP. Enum.Parse accepts member names or numbers and throws on
            // anything else.
            if (!String.IsNullOrEmpty(netBTStr))
            {
                NetBT = (NetBIOSTCPSetting)Enum.Parse(typeof(NetBIOSTCPSetting), netBTStr);
            }

            String ifMetricStr = elem.GetAttribute("InterfaceMetric");
            if (!String.IsNullOrEmpty(ifMetricStr))
            {
                InterfaceMetric = UInt32.Parse(ifMetricStr, CultureInfo.InvariantCulture);
            }

            // Deprecated (default is now false)
            String dnsReg = elem.GetAttribute("DNSReg");
            if (!String.IsNullOrEmpty(dnsReg))
            {
                DNSRegEnabled = Boolean.Parse(dnsReg);
            }

            // Deprecated (default is now false)
            String dnsDomReg = elem.GetAttribute("DNSDomReg");
            if (!String.IsNullOrEmpty(dnsDomReg))
            {
                DNSDomainRegEnabled = Boolean.Parse(dnsDomReg);
            }

            // Each DNSServer child contributes its IPAddress to DNSSearchPath in document order.
            // Export writes the same element back.
            IXmlNodeList nodes = elem.SelectNodes("DNSServer");
            foreach (IXmlElement node in nodes)
            {
                DNSSearchPath.Add(node.GetAttribute("IPAddress"));
            }

            nodes = elem.SelectNodes("IPEntry");
            foreach (IXmlElement node in nodes)
            {
                IPEntries.Add(new IPEntry(node));
            }

            nodes = elem.SelectNodes("GatewayEntry");
            foreach (IXmlElement node in nodes)
            {
                GatewayEntries.Add(new GatewayEntry(node));
            }
        }

        /// <summary>
        /// Writes DNSReg and DNSDomReg always, and writes the IP, gateway and DNS lists as child
        /// elements. The legacy IPAddress, SubnetMask and Gateway attributes are never written, so
        /// an element loaded in the legacy form is exported in the newer form. Booleans are written
        /// as "True" or "False", which Boolean.Parse reads back.
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement adapterSettingsElem = doc.CreateElement("NetworkAdapterSettings");
            adapterSettingsElem.SetAttribute("Name", Name);
            adapterSettingsElem.SetAttribute("AdapterName", AdapterName);
            adapterSettingsElem.SetAttribute("SettingsId", AdapterGUID);
            adapterSettingsElem.SetAttribute("MACAddress", MACAddress);
            adapterSettingsElem.SetAttribute("EnableDHCP", EnableDHCP.ToString());
            adapterSettingsElem.SetAttribute("EnableDHCPForDNS", EnableDHCPForDNS.ToString());
            adapterSettingsElem.SetAttribute("DNSDomain", DNSDomain);
            adapterSettingsElem.SetAttribute("DNSReg", DNSRegEnabled.ToString());
            adapterSettingsElem.SetAttribute("DNSDomReg", DNSDomainRegEnabled.ToString());
            adapterSettingsElem.SetAttribute("WINSPrimaryServer", WINSPrimaryServer);
            adapterSettingsElem.SetAttribute("WINSSecondaryServer", WINSSecondaryServer);
            adapterSettingsElem.SetAttribute("NetBT", NetBT.ToString());
            adapterSettingsElem.SetAttribute("InterfaceMetric", InterfaceMetric.ToString(CultureInfo.InvariantCulture.NumberFormat));

            foreach (IPEntry ipEntry in IPEntries)
            {
                adapterSettingsElem.AppendChild(ipEntry.Export(doc));
            }

            foreach (GatewayEntry gwEntry in GatewayEntries)
            {
                adapterSettingsElem.AppendChild(gwEntry.Export(doc));
            }

            foreach (String path in DNSSearchPath)
            {
                IXmlElement elem = doc.CreateElement("DNSServer");
                elem.SetAttribute("IPAddress", path);
                adapterSettingsElem.AppendChild(elem);
            }

            return adapterSettingsElem;
        }

        public Object Clone()
        {
            // MemberwiseClone copies the scalar fields and shares the list references with this
            // instance. The three lists are therefore replaced before they are filled, so that
            // edits to the clone's lists cannot reach this instance.
            NetworkAdapterSettings clone = this.MemberwiseClone() as NetworkAdapterSettings;
            clone.DNSSearchPath = new ObservableCollection<String>(); 
            clone.IPEntries = new ObservableCollection<IPEntry>();
            clone.GatewayEntries = new ObservableCollection<GatewayEntry>();

            // Shallow copy above or DNS property overwrites
            foreach (String path in DNSSearchPath)
            {
                clone.DNSSearchPath.Add(path);
            }

            foreach (IPEntry entry in IPEntries)
            {
                // IP and gateway entries are cloned one by one, while the DNS strings are added as
                // they are.
                clone.IPEntries.Add((IPEntry)entry.Clone());
            }

            foreach (GatewayEntry entry in GatewayEntries)
            {
                clone.GatewayEntries.Add((GatewayEntry)entry.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Overwrites this instance in place from other, including the name, adapter name, GUID and
        /// MAC address. This instance keeps its own collection objects, which are cleared and
        /// refilled, so code holding references to these lists sees the new contents.
        /// </summary>
        public void CopySettings(NetworkAdapterSettings other)
        {
            Name = other.Name;
            AdapterName = other.AdapterName;
            AdapterGUID = other.AdapterGUID;
            MACAddress = other.MACAddress;
            EnableDHCP = other.EnableDHCP;
            EnableDHCPForDNS = other.EnableDHCPForDNS;
            DNSDomain = other.DNSDomain;
            DNSRegEnabled = other.DNSRegEnabled;
            DNSDomainRegEnabled = other.DNSDomainRegEnabled;
            WINSPrimaryServer = other.WINSPrimaryServer;
            WINSSecondaryServer = other.WINSSecondaryServer;
            NetBT = other.NetBT;
            InterfaceMetric = other.InterfaceMetric;

            // All values are primitive, so deep copy required on collection allocated entries above
            this.IPEntries.Clear();
            this.DNSSearchPath.Clear();
            this.GatewayEntries.Clear();

            foreach (String path in other.DNSSearchPath)
            {
                this.DNSSearchPath.Add(path);
            }

            foreach (IPEntry entry in other.IPEntries)
            {
                this.IPEntries.Add((IPEntry)entry.Clone());
            }

            foreach (GatewayEntry entry in other.GatewayEntries)
            {
                this.GatewayEntries.Add((GatewayEntry)entry.Clone());
            }
        }

        /// <summary>
        /// obj must be a NetworkAdapterSettings: the direct cast throws for any other type, and a
        /// null obj fails at other.Name. AdapterName, AdapterGUID and MACAddress are not compared.
        /// </summary>
        public override bool Equals(Object obj)
        {
            NetworkAdapterSettings other = (NetworkAdapterSettings)obj;
            if ((other.Name != Name) || (other.DNSDomain != DNSDomain) ||
                (other.DNSRegEnabled != DNSRegEnabled) || (other.DNSDomainRegEnabled != DNSDomainRegEnabled) ||
                (other.EnableDHCP != EnableDHCP) || (other.EnableDHCPForDNS != EnableDHCPForDNS) ||
                (other.WINSPrimaryServer != WINSPrimaryServer) || (other.WINSSecondaryServer != WINSSecondaryServer) ||
                (other.NetBT != NetBT) || (other.InterfaceMetric != InterfaceMetric))
                return false;

            // With DHCP enabled the lists are not compared, so two settings that differ only in
            // their IP, gateway or DNS lists are equal. When the lists are compared, their order
            // matters.
            if (!EnableDHCP)
            {
                // Need to compare lists
                if (other.IPEntries.Count != IPEntries.Count)
                    return false;

                for (int i = 0; i < other.IPEntries.Count; i++)
                {
                    if (!other.IPEntries[i].Equals(IPEntries[i]))
                        return false;
                }

                if (other.GatewayEntries.Count != GatewayEntries.Count)
                    return false;

                for (int i = 0; i < other.GatewayEntries.Count; i++)
                {
                    if (!other.GatewayEntries[i].Equals(GatewayEntries[i]))
                        return false;
                }

                if (other.DNSSearchPath.Count != DNSSearchPath.Count)
                    return false;

                for (int i = 0; i < DNSSearchPath.Count; i++)
                {
                    if (other.DNSSearchPath[i] != DNSSearchPath[i])
                        return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public enum NetBIOSTCPSetting
        {
            // This order cannot be changed since the ordinal value is used for the WMI SetTcpipNetbios value
            EnableViaDHCP, Enable, Disable
        }
    }
}
