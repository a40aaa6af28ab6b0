/*
 * Models per-adapter IP settings and static routes, and reads and writes each of them as XML.
 * NetworkSettings owns a list of NetworkAdapterSettings. Each of those owns collections of
 * IPEntry, GatewayEntry and DNS server strings. Import and export walk this tree, and each XML
 * constructor parses the element that the matching Export writes. Clone and CopySettings clone
 * every entry, so the copy's collections are separate from the source's. Equality of adapter
 * settings looks at addresses, gateways and DNS servers only when DHCP is off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
  public class NetworkAdapterSettings : IXMLExportable
  {
    /// <summary>
    /// Stored in XML by member name. When the NetBT attribute is absent, the value stays at
    /// EnableViaDHCP, the first member with value 0.
    /// </summary>
    public enum NetBIOSTCPSetting
    {
      EnableViaDHCP,
      Enable,
      Disable
    }

    public static readonly String[] ADAPTERS = new String[]
      {
        "Local Area Connection",
        "Local Area Connection 2",
        "Local Area Connection 3",
        "Ethernet 1",
        "Ethernet 2",
        "Ethernet 3",
        "Wireless Network Connection"
      };
    /// <summary>
    /// Set only by a constructor or by CopySettings. It is the first field Equals compares.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// These three are saved, loaded and copied but are not part of Equals, so settings that differ
    /// only here compare equal. AdapterGUID is stored under the SettingsId attribute.
    /// </summary>
    public string AdapterName;
    public string MACAddress;
    public string AdapterGUID;

    public bool EnableDHCP { get; set; }
    public bool EnableDHCPForDNS { get; set; }
    public string DNSDomain { get; set; }
    public bool DNSRegEnabled { get; set; }
    public bool DNSDomainRegEnabled { get; set; }
    public String WINSPrimaryServer { get; set; }
    public String WINSSecondaryServer { get; set; }
    public NetBIOSTCPSetting NetBT { get; set; }
    public uint InterfaceMetric { get; set; }

    /// <summary>
    /// ObservableCollection raises change events on add, remove and clear. Clone replaces these
    /// references, while CopySettings clears and refills them in place.
    /// </summary>
    public IList<IPEntry> IPEntries = new ObservableCollection<IPEntry>();
    public IList<GatewayEntry> GatewayEntries = new ObservableCollection<GatewayEntry>();
    public IList<String> DNSSearchPath = new ObservableCollection<String>();

    public NetworkAdapterSettings(String name)
    {
      Name = name;
    }

    public NetworkAdapterSettings(XmlElement elem)
    {
      Name = elem.GetAttribute("Name");
      AdapterName = elem.GetAttribute("AdapterName");
      AdapterGUID = elem.GetAttribute("SettingsId");
      MACAddress = elem.GetAttribute("MACAddress");
      // Boolean.Parse throws FormatException when EnableDHCP is missing or is not True or False,
      // so this attribute is required.
      EnableDHCP = Boolean.Parse(elem.GetAttribute("EnableDHCP"));
      // From some reason (backward compatibility), the EnableDHCPForDNS attribute was not originally added to the config file. Setting EnableDHCPForDNS to that of EnableDHCP (old file compat)
      if (elem.HasAttribute("EnableDHCPForDNS"))
      {
        EnableDHCPForDNS = Boolean.Parse(elem.GetAttribute("EnableDHCPForDNS"));
      }
      else
      {
        EnableDHCPForDNS = EnableDHCP;
      }
      // Legacy single-address attributes: a non-empty IPAddress becomes the first IPEntry, and a
      // Gateway becomes the first GatewayEntry with metric 1, ahead of any child entries. Export
      // never writes these attributes, so a reloaded file carries them as child elements instead.
      String ipAddress = elem.GetAttribute("IPAddress");
      String subnetMask = elem.GetAttribute("SubnetMask");
      if (!String.IsNullOrEmpty(ipAddress))
        IPEntries.Add(new IPEntry(ipAddress, subnetMask));
      String gateway = elem.GetAttribute("Gateway");
      if (!String.IsNullOrEmpty(gateway))
        GatewayEntries.Add(new GatewayEntry(gateway, 1));
      DNSDomain = elem.GetAttribute("DNSDomain");
      WINSPrimaryServer = elem.GetAttribute("WINSPrimaryServer");
      WINSSecondaryServer = elem.GetAttribute("WINSSecondaryServer");
      String netbt = elem.GetAttribute("NetBT");
      if (!String.IsNullOrEmpty(netbt))
      {
        // Enum.Parse here is case-sensitive and throws for any text other than the three member
        // names.
        NetBT = (NetBIOSTCPSetting)Enum.Parse(typeof(NetBIOSTCPSetting), netbt);
      }
      // When the attribute is absent, InterfaceMetric stays 0. A negative or non-numeric value
      // makes UInt32.Parse throw.
      String ifmetric = elem.GetAttribute("InterfaceMetric");
      if (!String.IsNullOrEmpty(ifmetric))
        InterfaceMetric = UInt32.Parse(ifmetric, System.Globalization.CultureInfo.InvariantCulture);
      // DNSReg and DNSDomReg are optional, and each stays false when absent.
      String dnsreg = elem.GetAttribute("DNSReg");
      if( !String.IsNullOrEmpty(dnsreg))
        DNSRegEnabled = Boolean.Parse( dnsreg );
      String dnsdomreg = elem.GetAttribute("DNSDomReg");
      if (!String.IsNullOrEmpty(dnsdomreg))
        DNSDomainRegEnabled = Boolean.Parse(dnsdomreg);
      // DNSServer children keep their document order. Order matters because Equals compares
      // DNSSearchPath position by position.
      foreach (XmlElement dnsServer in elem.SelectNodes("DNSServer"))
      {
        DNSSearchPath.Add(dnsServer.GetAttribute("IPAddress"));
      }
      foreach (XmlElement ipEntry in elem.SelectNodes("IPEntry"))
      {
        IPEntries.Add(new IPEntry(ipEntry));
      }
      foreach (XmlElement gwEntry in elem.SelectNodes("GatewayEntry"))
      {
        GatewayEntries.Add(new GatewayEntry(gwEntry));
      }
    }

    /// <summary>
    /// Writes every scalar attribute, then the IPEntry, GatewayEntry and DNSServer children in that
    /// order. The XML constructor selects children by name, so this order does not affect reading.
    /// </summary>
    public XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = doc.CreateElement("NetworkAdapterSettings");
      elem.SetAttribute("Name", Name);
      elem.SetAttribute("AdapterName", AdapterName);
      elem.SetAttribute("SettingsId", AdapterGUID);
      elem.SetAttribute("MACAddress", MACAddress);
      elem.SetAttribute("EnableDHCP", EnableDHCP.ToString());
      elem.SetAttribute("EnableDHCPForDNS", EnableDHCPForDNS.ToString());
      elem.SetAttribute("DNSDomain", DNSDomain);
      elem.SetAttribute("DNSReg", DNSRegEnabled.ToString());
      elem.SetAttribute("DNSDomReg", DNSDomainRegEnabled.ToString());
      elem.SetAttribute("WINSPrimaryServer", WINSPrimaryServer);
      elem.SetAttribute("WINSSecondaryServer", WINSSecondaryServer);
      // Writes the enum member name, which Enum.Parse in the XML constructor reads back.
      elem.SetAttribute("NetBT", NetBT.ToString());
      elem.SetAttribute("InterfaceMetric", InterfaceMetric.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) );

      foreach (IPEntry entry in IPEntries)
      {
        elem.AppendChild(entry.Export(doc));
      }

      foreach (GatewayEntry entry in GatewayEntries)
      {
        elem.AppendChild(entry.Export(doc));
      }

      foreach (String dns in DNSSearchPath)
      {
        XmlElement child = doc.CreateElement("DNSServer");
        child.SetAttribute("IPAddress", dns);
        elem.AppendChild(child);
      }

      return elem;
    }

    /// <summary>
    /// MemberwiseClone also copies the collection references. The next three lines replace those
    /// references before refilling, so the clone and the original do not share lists or entry
    /// objects.
    /// </summary>
    public object Clone()
    {
      NetworkAdapterSettings settings = MemberwiseClone() as NetworkAdapterSettings;
      settings.DNSSearchPath = new ObservableCollection<string>();
      settings.IPEntries = new ObservableCollection<IPEntry>();
      settings.GatewayEntries = new ObservableCollection<GatewayEntry>();
      foreach (String dns in DNSSearchPath)
      {
        settings.DNSSearchPath.Add(dns);
      }
      foreach (IPEntry entry in IPEntries)
      {
        settings.IPEntries.Add(entry.Clone() as IPEntry);
      }
      foreach (GatewayEntry entry in GatewayEntries)
      {
        settings.GatewayEntries.Add(entry.Clone() as GatewayEntry);
      }

      return settings;
    }

    /// <summary>
    /// Clears and refills the existing collections rather than replacing them, so any code holding
    /// these list references sees the new contents.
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

      IPEntries.Clear();
      DNSSearchPath.Clear();
      GatewayEntries.Clear();
      foreach (String dns in other.DNSSearchPath)
      {
        DNSSearchPath.Add(dns);
      }
      foreach (IPEntry entry in other.IPEntries)
      {
        IPEntries.Add(entry.Clone() as IPEntry);
      }

      foreach (GatewayEntry entry in other.GatewayEntries)
      {
        GatewayEntries.Add(entry.Clone() as GatewayEntry);
      }
    }

    /// <summary>
    /// The argument must be a NetworkAdapterSettings, because the direct cast throws for any other
    /// type.
    /// </summary>
    public override bool Equals(object obj)
    {
      NetworkAdapterSettings other = (NetworkAdapterSettings)obj;
      if (other.Name != Name ||
        other.DNSDomain != DNSDomain ||
        other.DNSRegEnabled != DNSRegEnabled ||
        other.DNSDomainRegEnabled != DNSDomainRegEnabled ||
        other.EnableDHCP != EnableDHCP ||
        other.EnableDHCPForDNS != EnableDHCPForDNS ||
        other.WINSPrimaryServer != WINSPrimaryServer ||
        other.WINSSecondaryServer != WINSSecondaryServer ||
        other.NetBT != NetBT ||
        other.InterfaceMetric != InterfaceMetric )
      {
        return false;
      }

      // With DHCP on, the address, gateway and DNS lists are ignored, so two DHCP adapters with
      // different leftover static IPs compare equal. With DHCP off, each list must match in count
      // and in order.
      if (!EnableDHCP)
      {
        if (other.IPEntries.Count != IPEntries.Count)
        {
          return false;
        }
        else
          for (int ii = 0; ii < other.IPEntries.Count; ii++)
          {
            if (!other.IPEntries[ii].Equals(IPEntries[ii]))
            {
              return false;
            }
          }

        if (other.GatewayEntries.Count != GatewayEntries.Count)
        {
          return false;
        }
        else
          for (int ii = 0; ii < other.GatewayEntries.Count; ii++)
          {
            if (!other.GatewayEntries[ii].Equals(GatewayEntries[ii]))
            {
              return false;
            }
          }

        if (other.DNSSearchPath.Count != DNSSearchPath.Count)
        {
          return false;
        }
        else
          for (int ii = 0; ii < DNSSearchPath.Count; ii++)
          {
            if (other.DNSSearchPath[ii] != DNSSearchPath[ii])
            {
              return false;
            }
          }
      }

      return true;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }

  public class IPEntry : IXMLExportable, ICloneable
  {
    public string IPAddress { get; set; }
    public string SubnetMask { get; set; }

    public IPEntry(string ipAddress, string subnetMask)
    {
      IPAddress = ipAddress;
      SubnetMask = subnetMask;
    }

    /// <summary>
    /// A missing attribute yields an empty string, not null.
    /// </summary>
    public IPEntry(XmlElement elem)
    {
      IPAddress = elem.GetAttribute("IPAddress");
      SubnetMask = elem.GetAttribute("SubnetMask");
    }

    public XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = doc.CreateElement("IPEntry");
      elem.SetAttribute("IPAddress", IPAddress);
      elem.SetAttribute("SubnetMask", SubnetMask);
      return elem;
    }

    public object Clone()
    {
      return MemberwiseClone();
    }

    public override bool Equals(object obj)
    {
      IPEntry other = (IPEntry)obj;
      return IPAddress == other.IPAddress && SubnetMask == other.SubnetMask;
    }

    public override int GetHashCode()
    {
      // Built from the same two fields that Equals compares.
      return IPAddress.GetHashCode() + SubnetMask.GetHashCode();
    }
  }

  public class GatewayEntry : IXMLExportable, ICloneable
  {
    public string Gateway { get; set; }
    public int Metric { get; set; }

    public GatewayEntry(String gateway, int metric)
    {
      Gateway = gateway;
      Metric = metric;
    }

    public GatewayEntry(XmlElement elem)
    {
      Gateway = elem.GetAttribute("Gateway");
      // Metric is required: Int32.Parse throws if the attribute is missing or not numeric.
      Metric = Int32.Parse(elem.GetAttribute("Metric"), System.Globalization.CultureInfo.InvariantCulture);
    }

    public XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = doc.CreateElement("GatewayEntry");
      elem.SetAttribute("Gateway", Gateway);
      elem.SetAttribute("Metric", Metric.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) );
      return elem;
    }

    public object Clone()
    {
      return MemberwiseClone();
    }

    public override bool Equals(object obj)
    {
      GatewayEntry other = (GatewayEntry)obj;
      return Gateway == other.Gateway && Metric == other.Metric;
    }

    public override int GetHashCode()
    {
      return Gateway.GetHashCode() + Metric;
    }
  }

  public class NetworkRoute : IXMLExportable, ICloneable
  {
    public string Dest { get; set; }
    public string Mask { get; set; }
    public string NextHop { get; set; }
    public string NetInterface { get; set; }
    public bool DefaultMetric { get; set; }
    public int Metric { get; set; }
    public bool Persistent;

    /// <summary>
    /// The metric text Default sets DefaultMetric with Metric 0. Any other text is parsed as a
    /// number, for example 25 gives Metric 25 with DefaultMetric false, and non-numeric text throws
    /// FormatException.
    /// </summary>
    public NetworkRoute(string dest, string mask, string nextHop, string netInterface, string metric, bool persistent)
    {
      Dest = dest;
      Mask = mask;
      NextHop = nextHop;
      NetInterface = netInterface;
      if (metric == "Default")
      {
        DefaultMetric = true;
        Metric = 0;
      }
      else
      {
        Metric = Int32.Parse(metric);
      }
      Persistent = persistent;
    }

    public NetworkRoute(XmlElement elem)
    {
      Dest = elem.GetAttribute("Dest");
      Mask = elem.GetAttribute("Mask");
      NextHop = elem.GetAttribute("NextHop");
      NetInterface = elem.GetAttribute("Interface");
      // DefaultMetric is optional and counts as false when absent, and in that case the Metric
      // attribute is required.
      String defMetric = elem.GetAttribute("DefaultMetric");
      DefaultMetric = false;
      if (!String.IsNullOrEmpty(defMetric))
      {
        DefaultMetric = Boolean.Parse(defMetric);
      }
      if (!DefaultMetric)
      {
        Metric = Int32.Parse(elem.GetAttribute("Metric"), System.Globalization.CultureInfo.InvariantCulture);
      }
      String persistent = elem.GetAttribute("Persistent");
      if (!String.IsNullOrEmpty(persistent))
      {
        Persistent = Boolean.Parse(persistent);
      }
    }

    public XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = doc.CreateElement("Route");
      elem.SetAttribute("Dest", Dest);
      elem.SetAttribute("Mask", Mask);
      elem.SetAttribute("NextHop", NextHop);
      elem.SetAttribute("Interface", NetInterface);
      elem.SetAttribute("DefaultMetric", DefaultMetric.ToString());
      // Metric is written only for a non-default route, matching the XML constructor, which reads
      // it only in that case.
      if (!DefaultMetric)
      {
        elem.SetAttribute("Metric", Metric.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
      }
      elem.SetAttribute("Persistent", Persistent.ToString());

      return elem;
    }

    public object Clone()
    {
      return MemberwiseClone();
    }

    public override bool Equals(object obj)
    {
      NetworkRoute other = (NetworkRoute)obj;
      // Default routes hold Metric 0 in both constructors, so comparing Metric does not separate
      // two default routes.
      return Dest == other.Dest && Mask == other.Mask && NextHop == other.NextHop && NetInterface == other.NetInterface && DefaultMetric == other.DefaultMetric && Metric == other.Metric && Persistent == other.Persistent;
    }

    public override int GetHashCode()
    {
      // Leaves out DefaultMetric, but equal routes still hash alike because every field used here
      // is compared in Equals.
      return Dest.GetHashCode() + Mask.GetHashCode() + NextHop.GetHashCode() + NetInterface.GetHashCode() + Metric + Persistent.GetHashCode();
    }

    public override string ToString()
    {
      // Shows the word Default instead of the number when the route uses the default metric.
      return "Dest: " + Dest + " Mask: " + Mask + " Gateway: " + NextHop + " Interface: " + NetInterface + " Metric: " + (DefaultMetric ? "Default" : Metric.ToString()) + " Persistent: " + Persistent.ToString();
    }
  }

  public class NetworkSettings : IXMLExportable, ICloneable
  {
    public List<NetworkAdapterSettings> AdapterSettings = new List<NetworkAdapterSettings>();

    public NetworkSettings()
    {
    }

    /// <summary>
    /// Reads only direct NetworkAdapterSettings children, in document order.
    /// </summary>
    public NetworkSettings(XmlElement elem)
    {
      foreach (XmlElement adapter in elem.SelectNodes("NetworkAdapterSettings"))
      {
        AdapterSettings.Add(new NetworkAdapterSettings(adapter));
      }
    }

    public XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = doc.CreateElement("NetworkSettings");
      foreach (NetworkAdapterSettings settings in AdapterSettings)
      {
        elem.AppendChild(settings.Export(doc));
      }
      return elem;
    }

    /// <summary>
    /// Each adapter's settings are cloned, so the copy shares no adapter objects or entry lists
    /// with this instance.
    /// </summary>
    public object Clone()
    {
      NetworkSettings other = new NetworkSettings();
      foreach (NetworkAdapterSettings settings in AdapterSettings)
      {
        other.AdapterSettings.Add(settings.Clone() as NetworkAdapterSettings);
      }
      return other;
    }
  }
}
