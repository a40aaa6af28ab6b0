using System;
using System.Management;
using System.Collections.Generic;
using SELLELIN.Tools;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    #region WMIUtil

    /// <summary>
    /// Interface to WMI provides methods for accessing various functions
    /// in the operating system, like configuring the network settings or
    /// joining a domain.
    /// </summary>
    public static class WMIUtil
    {
        /// <summary>
        /// All WMI failures that are not thrown are logged through this shared "SystemLog" logger.
        /// </summary>
        public static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Device id for hard drive for getting the serial number.
        /// </summary>
        public static readonly string CF_DEVICEID = @"\\.\PHYSICALDRIVE0";

        /// <summary>
        /// Join the domain specified by options.
        /// </summary>
        public const uint JOIN_DOMAIN_OPT_JOIN_DOMAIN = 0x00000001;
        /// <summary>
        /// Create the machine account when joining the host into a domain.
        /// </summary>
        public const uint JOIN_DOMAIN_OPT_CREATE_ACCOUNT = 0x00000002;
        /// <summary>
        /// Deletes the machine account when leaving the host a domain.
        /// </summary>
        public const uint JOIN_DOMAIN_OPT_DELETE_ACCOUNT = 0x00000004;
        /// <summary>
        /// Join a domain even if the host is already joined to another domain.
        /// </summary>
        public const uint JOIN_DOMAIN_OPT_JOIN_IF_ALREADY_JOINED = 0x00000020;

        /// <summary>
        /// Deletes the machine account when leaving the host a domain.
        /// </summary>
        public const uint LEAVE_DOMAIN_OPT_NETSETUP_ACCT_DELETE = 0x00000002;

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal.
        /// </summary>
        /// <param name="value">Value to escape.</param>
        /// <returns>Escaped value.</returns>
        private static string EscapeWql(string value)
        {
            // A null value passes through unchanged, and concatenating it into the query leaves an
            // empty literal between the quotes.
            if (value == null)
                return value;
            // Backslashes are doubled before quotes are escaped, so a quote's added backslash is
            // not doubled again. For example, O'Neil\x becomes O\'Neil\\x. Reversing the two
            // Replace calls would turn \' into \\\' and change the meaning of the literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Retrieve Win32_ComputerSystem
        /// </summary>
        /// <returns>Win32_ComputerSystem or null if absent</returns>
        public static ManagementObject GetComputerSystem()
        {
            //create a "Select All" style query obect
            System.Management.SelectQuery query1 =
                new System.Management.SelectQuery("Win32_ComputerSystem");

            //create object searcher for Win32_ComputerSystem
            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(query1);

            // Only the first Win32_ComputerSystem instance is used. Returning from inside the
            // foreach ends the enumeration after one item. Null comes back only when the query
            // yields nothing, and callers such as GetSystemInfo and RenameComputer dereference the
            // result without checking it.
            foreach (ManagementObject mo in searcher.Get())
            {
                return mo;
            }
            return null;
        }

        /// <summary>
        /// Find a network adapter by its name.
        /// </summary>
        /// <param name="name">Network adapter name.</param>
        /// <returns>Network adapter (Win32_NetworkAdapter)</returns>
        public static ManagementObject FindNetworkAdapter(string name)
        {
            //create a "Select ... from ..." query
            System.Management.SelectQuery query1 =
                new System.Management.SelectQuery("Win32_NetworkAdapter", "NetConnectionID='" + EscapeWql(name) + "'");

            //create object searcher for Win32_NetworkAdapter
            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(query1);

            //enumerate results
            ManagementObjectCollection adapters = searcher.Get();

            //if we got one what we want
            if (adapters.Count == 1)
            {
                //our's
                foreach (ManagementObject mo in adapters)
                {
                    return mo;
                }
            }
            // Null is returned when no adapter or more than one adapter has this NetConnectionID,
            // so a duplicate connection name counts as not found.
            return null; //none found
        }

        /// <summary>
        /// Gets the configuration of a network adapter by its Win32_NetworkAdapter instance.
        /// </summary>
        /// <param name="networkAdapter">Win32_NetworkAdapter instance.</param>
        /// <returns>Win32_NetworkAdapterConfiguration</returns>
        public static ManagementObject FindNetworkAdapterConfiguration(ManagementObject networkAdapter)
        {
            //create a "Select ... from ..." query
            System.Management.SelectQuery query2 =
                new System.Management.SelectQuery("Win32_NetworkAdapterConfiguration", "Index=" + networkAdapter["Index"]);

            //create object searcher for Win32_NetworkAdapterConfiguration
            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(query2);

            // This creates a second searcher for the same query and replaces the one built just
            // above. Only this instance is enumerated.
            searcher = new ManagementObjectSearcher(query2);

            //enumerate results
            ManagementObjectCollection configurations = searcher.Get();

            //if we got one match from the searced
            if (configurations.Count == 1)
            {
                //our's
                foreach (ManagementObject mo in configurations)
                {
                    //mo is the object
                    return mo;
                }
            }
            // Null is returned both when no configuration exists and when more than one matches
            // the Index.
            return null; //none found
        }

        /// <summary>
        /// Finds restore point that matches the given criteria info.
        /// </summary>
        /// <param name="info">Restore point info where CreationTime and Description
        /// members must match.</param>
        /// <returns>System restore point object (SystemRestore management object)</returns>
        public static ManagementObject FindRestorePoint(SystemRestorePointInfo info)
        {
            // Restore points are read from root\DEFAULT instead of the default root\cimv2
            // namespace, because the SystemRestore class is registered there.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\DEFAULT",
                "SELECT * FROM SystemRestore WHERE Description = '" + EscapeWql(info.Description) + "' AND CreationTime = '" + EscapeWql(info.CreationTime) + "'");

            //enumerate results
            ManagementObjectCollection restorePoints = searcher.Get();

            //if we got one what we want
            if (restorePoints.Count == 1)
            {
                //our's
                foreach (ManagementObject mo in restorePoints)
                {
                    return mo;
                }
            }
            // Unlike the adapter lookups, a missing or ambiguous restore point throws instead of
            // returning null. Zero matches and two or more matches both end here.
            throw new Exception("System restore point was not found");
        }

        /// <summary>
        /// Get computer name and domain settings.
        /// </summary>
        /// <param name="computerName">The computer name.</param>
        /// <param name="domainOrWorkgroup">Name of the domain or workgroup.</param>
        /// <param name="isDomain">if set to <c>true</c> the given domain name is a real domain
        /// instead of a workgroup.</param>
        public static void GetSystemInfo(out string computerName, out string domainOrWorkgroup, out bool isDomain)
        {
            //get it
            ManagementObject comp = GetComputerSystem();

            //return the values
            computerName = (string)comp["Name"];
            // For a computer in a workgroup, Domain holds the workgroup name. PartOfDomain tells
            // which of the two it is.
            domainOrWorkgroup = (string)comp["Domain"];
            // The unboxing cast throws if PartOfDomain comes back null.
            isDomain = (bool)comp["PartOfDomain"];
        }

        /// <summary>
        /// Gets the serial number of a physical storage device (hard drive, cf card).
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <returns>Serial number of the device.</returns>
        public static string GetSerialNumber(string deviceId)
        {
            //get physical media
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            // Every physical medium is enumerated, and Tag is compared against deviceId with exact
            // case, as in CF_DEVICEID.
            System.Management.ManagementObjectCollection objCol = searcher.Get();

            //enumerate them
            foreach (System.Management.ManagementObject mo in objCol)
            {
                //check the device id
                if ((string)mo["Tag"] == deviceId)
                {
                    //serial number is here
                    string s = (string)mo["SerialNumber"];
                    // A device that is found but has no serial number gives an empty string. A
                    // device id that matches nothing throws instead.
                    if (s != null)
                        return s;
                    else
                        return "";
                }
            }
            // This is reached only when no Win32_PhysicalMedia entry has a Tag equal to deviceId.
            throw new Exception("Device not found");
        }

        /// <summary>
        /// Joins the domain or workgroup.
        /// </summary>
        /// <param name="domainName">Name of the domain or workgroup to join.</param>
        /// <param name="username">Username on the domain controller.</param>
        /// <param name="password">Password for the user.</param>
        /// <param name="options">Join options.</param>
        public static void JoinDomainOrWorkgroup(string domainName, string username, string password, uint options)
        {
            //get Win32_ComputerSystem instance
            ManagementObject computerSystem = GetComputerSystem();

            //get method parameters
            ManagementBaseObject args = computerSystem.GetMethodParameters("JoinDomainOrWorkgroup");

            //set method arguments
            args["FJoinOptions"] = options;
            // The same call is used for both domains and workgroups. The meaning of Name follows
            // from the options bits, for example JOIN_DOMAIN_OPT_JOIN_DOMAIN combined with
            // JOIN_DOMAIN_OPT_CREATE_ACCOUNT gives 0x3.
            args["Name"] = domainName;
            // The password and user name are passed to WMI as given. Null is accepted when the
            // options need no credentials.
            args["Password"] = password;
            args["UserName"] = username;

            //call method 
            ManagementBaseObject outParams = computerSystem.InvokeMethod("JoinDomainOrWorkgroup", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret != 0)
            {
                // Any nonzero ReturnValue is treated as failure, and the numeric code is put in
                // the exception message.
                throw new Exception("WMI Error: JoinDomainOrWorkgroup failed with error " + outParams["ReturnValue"]);
            }
        }

        /// <summary>
        /// Leaves the current domain and/or workgroup.
        /// </summary>
        /// <param name="username">Domain admin user name</param>
        /// <param name="password">Domain admin password</param>
        /// <param name="options">Leave options.</param>
        public static void UnjoinDomainOrWorkgroup(string username, string password, uint options)
        {
            //get Win32_ComputerSystem instance
            ManagementObject computerSystem = GetComputerSystem();

            //get method parameters
            ManagementBaseObject args = computerSystem.GetMethodParameters("UnjoinDomainOrWorkgroup");

            //set method arguments
            args["FUnjoinOptions"] = options;
            // The credentials are used by the unjoin, for example to delete the machine account
            // when LEAVE_DOMAIN_OPT_NETSETUP_ACCT_DELETE is set.
            args["Password"] = password;
            args["UserName"] = username;

            //call method 
            ManagementBaseObject outParams = computerSystem.InvokeMethod("UnjoinDomainOrWorkgroup", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret != 0)
            {
                // Failure throws here, whereas RenameComputer and the Set methods log the error
                // and return false.
                throw new Exception("WMI Error: UnjoinDomainOrWorkgroup failed with error " + outParams["ReturnValue"]);
            }
        }

        /// <summary>
        /// Renames the computer.
        /// </summary>
        /// <param name="newName">New name of the computer.</param>
        /// <returns>True if the computer was renamed, false in any other case.</returns>
        public static bool RenameComputer(string newName)
        {
            //computer name
            ManagementObject comp = GetComputerSystem();

            //get args
            ManagementBaseObject args = comp.GetMethodParameters("Rename");

            //set new name
            args["Name"] = newName;

            //call method rename()
            ManagementBaseObject outParams = comp.InvokeMethod("Rename", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret == 0)
                return true;

            //got an error
            systemLog.Error("WMI Error: System rename failed with error " + outParams["ReturnValue"]);

            //report failure
            return false;
        }

        /// <summary>
        /// Gets the network settings by checking all hard-coded adapter names.
        /// </summary>
        /// <returns>Network settings.</returns>
        public static NetworkSettings GetNetworkSettings()
        {
            // Adapters are collected in the order of ADAPTERS. Names that are absent on this
            // machine are skipped, so the list may be empty.
            NetworkSettings ns = new NetworkSettings();

            //try all names
            foreach (string name in NetworkSettings.ADAPTERS)
            {
                // Each name costs two WMI queries, one for the adapter and one for its
                // configuration.
                NetworkAdapterSettings ad = GetAdapterSettings(name);
                if (ad != null)
                    ns.AdapterSettings.Add(ad);
            }

            return ns;
        }

        /// <summary>
        /// Gets the settings of a network adapter by its name.
        /// </summary>
        /// <param name="adapterName">Name of the network adapter.</param>
        /// <returns>Network adapter settings or null if the network adapter doesn't exist.</returns>
        public static NetworkAdapterSettings GetAdapterSettings(string adapterName)
        {
            //find this adapter's instance
            ManagementObject networkAdapter = FindNetworkAdapter(adapterName);

            //check if its there
            if (networkAdapter == null)
                return null;

            //find its configuration
            ManagementObject networkAdapterConfiguration = FindNetworkAdapterConfiguration(networkAdapter);

            //check if we have the information that we are looking for
            if (networkAdapterConfiguration == null)
                return null;

            //create new settings
            NetworkAdapterSettings adapterSettings = new NetworkAdapterSettings(adapterName);

            //collect the information
            adapterSettings.AdapterName = (string)networkAdapter["Name"];
            // String fields are normalized from null to an empty string so that later code and the
            // XML export never see null.
            if (adapterSettings.AdapterName == null)
                adapterSettings.AdapterName = "";
            adapterSettings.MACAddress = (string)networkAdapter["MACAddress"];
            if (adapterSettings.MACAddress == null)
                adapterSettings.MACAddress = "";
            // SettingID is the adapter's GUID string, taken from the configuration rather than
            // from the adapter object.
            adapterSettings.AdapterGUID = (string)networkAdapterConfiguration["SettingID"];
            if (adapterSettings.AdapterGUID == null)
                adapterSettings.AdapterGUID = "";

            // Boolean and numeric properties are cast only when present. Otherwise the
            // NetworkAdapterSettings default is kept.
            object val = networkAdapterConfiguration["DHCPEnabled"];
            if (val != null)
                adapterSettings.EnableDHCP = (bool)val;

            // IPAddress and IPSubnet are read as parallel arrays, so subnets[j] is paired with
            // addrs[j]. If WMI returned fewer subnets than addresses, the loop would throw on the
            // index, so both arrays must be the same length.
            string[] addrs = (string[])networkAdapterConfiguration["IPAddress"];
            string[] subnets = (string[])networkAdapterConfiguration["IPSubnet"];
            if (addrs != null)
            {

                //create set of ip address objects
                for (int j = 0; j < addrs.Length; j++)
                {
                    //add new entry
                    adapterSettings.IPEntries.Add(new IPEntry(addrs[j], subnets[j]));
                }                       
            }

            //gateways are referenced with an one-to-one mapping
            string[] gateways = (string[])networkAdapterConfiguration["DefaultIPGateway"];
            // GatewayCostMetric is indexed by the same j as DefaultIPGateway. Each gateway takes
            // the metric at its own position, for example gateways[1] with metrics[1]. The metrics
            // array must be at least as long as the gateways array.
            ushort[] metrics = (ushort[])networkAdapterConfiguration["GatewayCostMetric"];
            if (gateways != null)
            {
                // When the adapter reports no default gateway, the gateways array is null and
                // GatewayEntries stays empty.
                for (int j = 0; j < gateways.Length; j++)
                    adapterSettings.GatewayEntries.Add(new GatewayEntry(gateways[j], (int)metrics[j]));
            }            

            //DNS
            adapterSettings.DNSDomain = (string)networkAdapterConfiguration["DNSDomain"];
            if (adapterSettings.DNSDomain == null)
                adapterSettings.DNSDomain = "";

            val = networkAdapterConfiguration["FullDNSRegistrationEnabled"];
            if (val != null)
                adapterSettings.DNSRegEnabled = (bool)val;
            val = networkAdapterConfiguration["DomainDNSRegistrationEnabled"];
            if (val != null)
                adapterSettings.DNSDomainRegEnabled = (bool)val;

            // The DNS servers keep the order WMI reports them in, which is the search order.
            string[] dnss = (string[])networkAdapterConfiguration["DNSServerSearchOrder"];
            if (dnss != null)
            {
                //add dns search path entries            
                foreach (string dns in dnss)
                {
                    adapterSettings.DNSSearchPath.Add(dns);
                }                
            }

            //WINS
            adapterSettings.WINSPrimaryServer = (string)networkAdapterConfiguration["WINSPrimaryServer"];
            if (adapterSettings.WINSPrimaryServer == null)
                adapterSettings.WINSPrimaryServer = "";
            adapterSettings.WINSSecondaryServer = (string)networkAdapterConfiguration["WINSSecondaryServer"];
            if (adapterSettings.WINSSecondaryServer == null)
                adapterSettings.WINSSecondaryServer = "";

            // TcpipNetbiosOptions is cast straight to the enum. A value with no named member is
            // still stored as a number.
            val = networkAdapterConfiguration["TcpipNetbiosOptions"];
            if (val != null)
            {
                uint v = (uint)val;
                adapterSettings.NetBT = (NetworkAdapterSettings.NetBIOSTCPSetting)v;
            }

            // IPConnectionMetric is uint in WMI. A lower value means the interface is preferred.
            val = networkAdapterConfiguration["IPConnectionMetric"];
            if (val != null)
                adapterSettings.InterfaceMetric = (uint)val;

            return adapterSettings;
        }

        /// <summary>
        /// Gets the certain WMI attributes of the network adapter specified by adapterName
        /// </summary>
        /// <param name="adapterName">Name of the network adapter (Win32_NetworkAdapterNetConnectionID).</param>
        /// <param name="dnsDomain">The DNS domain (Win32_NetworkAdapterConfiguration.DNSDomain).</param>
        /// <param name="netBT">The NetBT over TCP/IP settings (Win32_NetworkAdapterConfiguration.TcpipNetbiosOptions).</param>
        /// <returns>false on error</returns>
        public static bool GetWMIAdapterSettings(string adapterName, out string dnsDomain, out NetworkAdapterSettings.NetBIOSTCPSetting netBT)
        {
            // Both lookups return null rather than throwing. Each failure path sets both out
            // values and returns false.
            ManagementObject mo1 = FindNetworkAdapter(adapterName);

            if (mo1 == null)
            {
                dnsDomain = "";
                netBT = NetworkAdapterSettings.NetBIOSTCPSetting.Disable;
                return false;
            }

            ManagementObject mo2 = FindNetworkAdapterConfiguration(mo1);

            if (mo2 == null)
            {
                dnsDomain = "";
                netBT = NetworkAdapterSettings.NetBIOSTCPSetting.Disable;
                return false;
            }

            //read DNS Domain and Netbios settings
            dnsDomain = (string)mo2["DNSDomain"];
            if (dnsDomain == null)
                dnsDomain = "";

            object val = mo2["TcpipNetbiosOptions"];
            if (val != null)
            {
                uint v = (uint)val;
                netBT = (NetworkAdapterSettings.NetBIOSTCPSetting)v;
            }
            else
            {
                // A missing NetBIOS option is reported as failure, even though dnsDomain has
                // already been read.
                netBT = NetworkAdapterSettings.NetBIOSTCPSetting.Disable;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the DNS domain name to use for DNS dynamic registration.
        /// </summary>
        /// <param name="networkAdapterConfiguration">Win32_NetworkAdapterConfiguration instance.</param>
        /// <param name="dnsDomain">DNS domain name.</param>
        public static bool SetDNSDomain(ManagementObject networkAdapterConfiguration, string dnsDomain)
        {
            //get parameters
            ManagementBaseObject args = networkAdapterConfiguration.GetMethodParameters("SetDNSDomain");

            //set name
            args["DNSDomain"] = dnsDomain;
            
            //call method 
            ManagementBaseObject outParams = networkAdapterConfiguration.InvokeMethod("SetDNSDomain", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret == 0)
                return true;

            // A failure is logged, not thrown, so callers have to check the returned bool.
            systemLog.Error("WMI Error: SetDNSDomain failed with error " + outParams["ReturnValue"]);

            return false;
        }

        /// <summary>
        /// Sets the DNS registration mode.
        /// </summary>
        /// <param name="networkAdapterConfiguration">Win32_NetworkAdapterConfiguration instance.</param>
        /// <param name="regEnabled">Enables all DNS registration.</param>
        /// <param name="domainRegEnabled">Registers the adapter under the domain name.</param>
        public static bool SetDynamicDNSRegistration(ManagementObject networkAdapterConfiguration, bool regEnabled, bool domainRegEnabled)
        {
            //get parameters
            ManagementBaseObject args = networkAdapterConfiguration.GetMethodParameters("SetDynamicDNSRegistration");

            //set name
            args["FullDNSRegistrationEnabled"] = regEnabled;
            // Both flags are sent in one call, so the domain flag cannot be changed without also
            // setting the full-registration flag.
            args["DomainDNSRegistrationEnabled"] = domainRegEnabled;
            
            //call method 
            ManagementBaseObject outParams = networkAdapterConfiguration.InvokeMethod("SetDynamicDNSRegistration", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret == 0)
                return true;

            systemLog.Error("WMI Error: SetDynamicDNSRegistration failed with error " + outParams["ReturnValue"]);

            return false;
        }

        /// <summary>
        /// Sets the metric of the interface represented by networkAdapterConfiguration.
        /// A lower value for metric indicates a more preferred interface. The interface metric
        /// value is limited to a maximum of 9999.
        /// </summary>
        /// <param name="networkAdapterConfiguration">The network adapter configuration.</param>
        /// <param name="metric">The metric.</param>
        public static bool SetInterfaceMetric(ManagementObject networkAdapterConfiguration, uint metric)
        {
            //get parameters
            ManagementBaseObject args = networkAdapterConfiguration.GetMethodParameters("SetIPConnectionMetric");

            //set metric
            args["IPConnectionMetric"] = metric;
            
            //call method 
            ManagementBaseObject outParams = networkAdapterConfiguration.InvokeMethod("SetIPConnectionMetric", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret == 0)
                return true;

            // A metric above 9999 is not checked here and is left for WMI to reject through a
            // nonzero ReturnValue.
            systemLog.Error("WMI Error: SetIPConnectionMetric failed with error " + outParams["ReturnValue"]);

            return false;
        }

        /// <summary>
        /// Enables or disables NETBios over TCP/IP.
        /// </summary>
        /// <param name="networkAdapterConfiguration">Win32_NetworkAdapterConfiguration instance.</param>
        /// <param name="setting">New setting.</param>
        public static bool SetTcpipNetbios(ManagementObject networkAdapterConfiguration, uint setting)
        {
            //get parameters
            ManagementBaseObject args = networkAdapterConfiguration.GetMethodParameters("SetTcpipNetbios");

            //set it
            args["TcpipNetbiosOptions"] = setting;

            //call method 
            ManagementBaseObject outParams = networkAdapterConfiguration.InvokeMethod("SetTcpipNetbios", args, null);

            //result is ReturnValue in outParams
            uint ret = (uint)outParams["ReturnValue"];

            //check it
            if (ret == 0)
                return true;

            // The setting is passed as a raw uint, so callers must convert from NetBIOSTCPSetting
            // themselves.
            systemLog.Error("WMI Error: SetTcpipNetbios failed with error " + outParams["ReturnValue"]);

            return false;
        }

        /// <summary>
        /// List system restore points available in the current system.
        /// </summary>
        public static IList<SystemRestorePointInfo> ListRestorePoints()
        {
            //need WMI query
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\DEFAULT",
                "SELECT * FROM SystemRestore");

            //list is probably more expoedient
            List<SystemRestorePointInfo> ps = new List<SystemRestorePointInfo>();

            //collect points
            foreach (ManagementObject mo in searcher.Get())
            {
                //create new info
                SystemRestorePointInfo info = new SystemRestorePointInfo((string)mo["Description"], (string)mo["CreationTime"]);

                //save it
                ps.Add(info);
            }

            // An empty list is returned when no restore points exist. The entries come in the
            // order WMI enumerates them.
            return ps;
        }

        /// <summary>
        /// Invokes a system restore. The system will be restarted by calling this method.
        /// </summary>
        /// <param name="info">Restore point info.</param>
        public static void SystemRestore(SystemRestorePointInfo info)
        {
            // The restore point is looked up first, so an unknown Description and CreationTime
            // pair throws before any restore is started.
            ManagementObject mo = FindRestorePoint(info);

            //need scope for this operation
            ManagementScope ms = new ManagementScope(@"\root\Default");

            //need class
            string path = "SystemRestore";

            //get the class object
            using (ManagementClass mc = new ManagementClass(ms, new ManagementPath(path), null))
            {
                //get method parameters
                ManagementBaseObject args = mc.GetMethodParameters("Restore");

                //set restore point number
                args["SequenceNumber"] = mo["SequenceNumber"];

                //call method 
                ManagementBaseObject outParams = mc.InvokeMethod("Restore", args, null);

                //result is ReturnValue in outParams
                uint ret = (uint)outParams["ReturnValue"];

                //check it
                if (ret != 0)
                    throw new Exception("WMI Error: System restore failed with error " + outParams["ReturnValue"]);
            }
        }
    }

    #endregion

    #region NetworkSettings

    /// <summary>
    /// Network settings of the device.
    /// </summary>
    public class NetworkSettings : IXMLExportable, ICloneable
    {
        /// <summary>
        /// Hard coded adapter names. Use this array to access the network information.
        /// </summary>
        public static readonly string[] ADAPTERS = new string[] {  
            "Local Area Connection", 
            "Local Area Connection 2", 
            "Local Area Connection 3", 
            "Ethernet 1", 
            "Ethernet 2",
            "Ethernet 3", 
            "Wireless Network Connection" 
        };

        /// <summary>
        /// List of adapter settings.
        /// </summary>
        public List<NetworkAdapterSettings> AdapterSettings = new List<NetworkAdapterSettings>();

        /// <summary>
        /// Ctor
        /// </summary>
        public NetworkSettings()
        {
        }

        /// <summary>
        /// Ctor from xml element.
        /// </summary>
        /// <param name="elem">xml element - network settings</param>
        public NetworkSettings(IXmlElement elem)
        {
            //get all network settings entries
            IXmlNodeList nas = elem.SelectNodes(typeof(NetworkAdapterSettings).Name);

            //enumerate them and create instances
            foreach (IXmlElement entry in nas)
            {
                // Only direct children named NetworkAdapterSettings are read. Other elements are
                // ignored.
                AdapterSettings.Add(new NetworkAdapterSettings(entry));
            }
        }

        /// <summary>
        /// Creates the xml representation.
        /// </summary>
        /// <param name="doc">Document object</param>
        /// <returns>Element</returns>
        public IXmlElement Export(IXmlDocument doc)
        {
            //create own entry
            IXmlElement res = doc.CreateElement("NetworkSettings");

            //append network settings for each adapter
            foreach (NetworkAdapterSettings ads in this.AdapterSettings)
            {
                // The export writes a NetworkSettings element with one child per adapter, which
                // matches what the XML constructor reads back.
                res.AppendChild(ads.Export(doc));
            }

            return res;
        }

        #region ICloneable Members

        /// <summary>
        /// Cloning support.
        /// </summary>
        public object Clone()
        {
            //create new instance
            NetworkSettings ns = new NetworkSettings();

            //make copies of all adapter settings
            foreach (NetworkAdapterSettings ads in this.AdapterSettings)
            {
                //a copy
                ns.AdapterSettings.Add(ads.Clone() as NetworkAdapterSettings);
            }

            // Each adapter entry is cloned so that editing the copy leaves the original unchanged.
            // The as cast yields null if Clone returns another type.
            return ns;
        }

        #endregion
    }

    #endregion
}
