/*
 * Describes an appliance by its serial and Ethernet port counts, workgroup, version and device
 * info, held as observable properties that raise change notifications. A description is filled
 * either from a GetDeviceIDResponse through Initialize or from an XML element. Export writes that
 * element with the same attribute names, so a description can be saved and read back. The version
 * is stored only as text, and the Version property parses and formats that text.
 * UnsolicitedCommandEventArgs pairs a command with its response for event handlers.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
  /// <summary>
  /// Both values are fixed at construction because the setters are private.
  /// </summary>
  public class UnsolicitedCommandEventArgs : EventArgs
  {
    public CommandResponse Response { get; private set; }
    public Command Command { get; private set; }

    public UnsolicitedCommandEventArgs(CommandResponse response, Command cmd)
    {
      this.Response = response;
      this.Command = cmd;
    }
  }

  public class ApplianceDescription : ObservableObject, IXMLExportable
  {
    static PropertyChangedEventArgs _numSerialPortsArgs = ObservableHelper.CreateArgs<ApplianceDescription>(x => x.NumberOfSerialPorts);
    private uint m_numSerialPorts;

    static PropertyChangedEventArgs _numEthernetPortsArgs = ObservableHelper.CreateArgs<ApplianceDescription>(x => x.NumberOfEthernetPorts);
    private uint m_numEthernetPorts;

    static PropertyChangedEventArgs _workgroupArgs = ObservableHelper.CreateArgs<ApplianceDescription>(x => x.Workgroup);
    private string m_workgroup;

    static PropertyChangedEventArgs _versionArgs = ObservableHelper.CreateArgs<ApplianceDescription>(x => x.Version);
    static PropertyChangedEventArgs _strVersionArgs = ObservableHelper.CreateArgs<ApplianceDescription>(x => x.StringVersion);
    private string m_strVersion;

    public ApplianceDescription()
    { }

    public ApplianceDescription(GetDeviceIDResponse devID)
    {
      Initialize(devID);
    }

    /// <summary>
    /// Each port attribute must hold an unsigned integer or UInt32.Parse throws; the device info is
    /// read from the child element named DeviceInfo.
    /// </summary>
    public ApplianceDescription(IXmlElement elem)
    {
      NumberOfSerialPorts = UInt32.Parse(elem.GetAttribute("NumSerialPorts"));
      NumberOfEthernetPorts = UInt32.Parse(elem.GetAttribute("NumEthernetPorts"));
      Workgroup = elem.GetAttribute("Workgroup");
      StringVersion = elem.GetAttribute("Version");
      var devID = elem.SelectSingleNode("DeviceInfo") as IXmlElement;
      DeviceInfo = new DeviceInfo(devID);
    }

    #region IXMLExportable Members

    /// <summary>
    /// Writes the attributes that the XML constructor reads and appends the device info's own
    /// exported element as a child.
    /// </summary>
    public IXmlElement Export(IXmlDocument doc)
    {
      IXmlElement root = doc.CreateElement("ApplianceDescription");

      root.SetAttribute("NumSerialPorts", NumberOfSerialPorts.ToString());
      root.SetAttribute("NumEthernetPorts", NumberOfEthernetPorts.ToString());
      root.SetAttribute("Workgroup", Workgroup);
      root.SetAttribute("Version", StringVersion);
      var devInfo = DeviceInfo.Export(doc);
      root.AppendChild(devInfo);
      return root;
    }
    #endregion

    public void Initialize(GetDeviceIDResponse devID)
    {
      NumberOfSerialPorts = devID.NumberOfSerialPorts;
      NumberOfEthernetPorts = devID.NumberOfEthernetPorts;
      Workgroup = devID.Workgroup;
      // The version text is built from the device ID's major and minor revisions, so revisions 3
      // and 7 give "3.7".
      StringVersion = string.Format("{0}.{1}", devID.DeviceID.MajorRev, devID.DeviceID.MinorRev);
      DeviceInfo = devID.DeviceID;
    }

    public uint NumberOfSerialPorts
    {
      get { return m_numSerialPorts; }
      set
      {
        if (m_numSerialPorts != value)
        {
          m_numSerialPorts = value;
          RaisePropertyChanged(_numSerialPortsArgs);
        }
      }
    }

    public uint NumberOfEthernetPorts
    {
      get { return m_numEthernetPorts; }
      set
      {
        if (m_numEthernetPorts != value)
        {
          m_numEthernetPorts = value;
          RaisePropertyChanged(_numEthernetPortsArgs);
        }
      }
    }

    public string Workgroup
    {
      get { return m_workgroup; }
      set
      {
        if (m_workgroup != value)
        {
          m_workgroup = value;
          RaisePropertyChanged(_workgroupArgs);
        }
      }
    }

    [XmlIgnore]
    public Version Version
    {
      // Parses StringVersion on every read, so "3.7" yields Version 3.7 and null text yields null;
      // XmlIgnore leaves only StringVersion for XML serialization.
      get { return StringVersion == null ? null : new Version(StringVersion); }
      set { StringVersion = value != default(Version) ? value.ToString() : null; }
    }

    public string StringVersion
    {
      get { return m_strVersion; }
      set
      {
        if (m_strVersion != value)
        {
          m_strVersion = value;
          // Both notifications are raised because Version is derived from this field.
          RaisePropertyChanged(_strVersionArgs);
          RaisePropertyChanged(_versionArgs);
        }
      }
    }

    public DeviceInfo DeviceInfo { get; set; }
  }
}
