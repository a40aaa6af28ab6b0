/*
 * Reads and changes the IP, gateway, DNS and WINS settings of Windows network adapters, and the
 * routing table, by running netsh and route, reading the registry and calling WMIUtil. When
 * Win32Utility.isWin7 is false, the text printed by "netsh interface ip show config" is split into
 * one list of lines per adapter, and GetValue and GetList pick labelled values out of it; when
 * isWin7 is set, the Tcpip and NetBT registry keys are read instead. WMI values are merged over
 * either source. ApplyNetworkSettings reads each adapter's current settings and issues netsh and
 * WMI calls only when they differ from the requested ones, retrying once with the old settings
 * when EnableStatic returns -1001. GetNetworkRoutes parses "route print" output and
 * ModifyNetworkRoute builds route commands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;

using log4net;

using Win32Utils;

namespace SELLELIN.valreNo.CommBase
{
    #region Class NetshUtil
    /// <summary>
    /// Holds only static members; the two loggers are the only state the methods share.
    /// </summary>
    public class NetshUtil
    {
        /// <summary>
        /// systemLog receives parse and command failures; auditLog gets one summary line for each
        /// adapter that ApplyNetworkSettings changes.
        /// </summary>
        public static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
        public static readonly ILog auditLog = LogManager.GetLogger("AuditLog");

        #region Methods
        /// <summary>
        /// Builds a NetworkSettings with one entry for each name in NetworkSettings.ADAPTERS that
        /// could be read, kept in ADAPTERS order. Names with no netsh section, and adapters whose
        /// read returned null, are left out, so the result can hold no adapters at all.
        /// </summary>
        public static NetworkSettings GetNetworkSettings()
        {
            string hostname;
            string productVersion;
            bool isXP;
            WMIUtil.GetSystemInfo(out hostname, out productVersion, out isXP);

            NetworkSettings settings = new NetworkSettings();

            // One netsh call with an empty name lists every interface, so each adapter's lines are
            // looked up here instead of running netsh once per adapter; with isWin7 set this
            // returns null.
            Dictionary<string, List<string>> dictAdapterConfigs = GetAdapterConfigs("");  // will be null on Win7

            foreach (string adapterName in NetworkSettings.ADAPTERS)
            {
                List<string> adapterConfig = null;
                // The isWin7 test comes first so that TryGetValue is never called on the null
                // dictionary; adapterConfig then stays null, which the isWin7 path of
                // GetAdapterSettings accepts.
                if (Win32Utility.isWin7 || dictAdapterConfigs.TryGetValue(adapterName, out adapterConfig))
                {
                    bool wmiSucceeded;
                    NetworkAdapterSettings adapterSettings = GetAdapterSettings(adapterName, adapterConfig,
                                                                                out wmiSucceeded);
                    if (adapterSettings != null)
                    {
                        settings.AdapterSettings.Add(adapterSettings);
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Returns a dictionary mapping an adapter name to its "netsh interface ip show config" results.
        /// </summary>
        private static Dictionary<string, List<string>> GetAdapterConfigs(string adapterName)
        {
            // With isWin7 set no netsh call is made and null comes back; if netsh exits with a
            // nonzero code, an empty dictionary is returned.
            if (Win32Utility.isWin7)
                return null;

            Dictionary<string, List<string>> dictAdapterConfigs = new Dictionary<string, List<string>>();

            List<string> results = new List<string>();

            string cmd = "interface ip show config";
            if (!String.IsNullOrEmpty(adapterName))
            {
                cmd += " \"" + QuotedArg(adapterName) + '"';
            }
            int rc = Win32Utility.ExecuteCommand("netsh", cmd, results);
            if (rc != 0)
            {
                return dictAdapterConfigs;
            }

            // Lines that come before the first "Configuration for interface" header go into this
            // list, which is never stored in the dictionary, so those lines are dropped.
            List<string> adapterConfig = new List<string>();
            for (int i = 0; i < results.Count; i++)
            {
                string s = results[i];
                if (s.StartsWith("Configuration for interface"))  // not i18N friendly
                {
                    int pos1 = s.IndexOf('"');
                    if (pos1 != -1)
                    {
                        int pos2 = s.IndexOf('"', pos1 + 1);
                        if (pos2 != -1)
                        {
                            // Takes the text between the first two double quotes: a header line
                            // ending in "Eth 1"" gives the key Eth 1, and the lines that follow
                            // become its list.
                            string adapter = s.Substring(pos1 + 1, pos2 - pos1 - 1);
                            adapterConfig = new List<string>();
                            // Assignment through the indexer means that a repeated header name
                            // replaces the earlier list, so the last section with that name wins.
                            dictAdapterConfigs[adapter] = adapterConfig;
                        }
                    }                    
                }
                else
                    adapterConfig.Add(s);
            }
            return dictAdapterConfigs;
        }

        /// <summary>
        /// Runs netsh for this adapter alone. When the output has no section for the name, the
        /// method returns null with wmiSucceeded true, so callers can tell "not found" from a WMI
        /// failure.
        /// </summary>
        public static NetworkAdapterSettings GetAdapterSettings(string adapterName, out bool wmiSucceeded)
        {
            if (Win32Utility.isWin7)
            {
                return GetAdapterSettings(adapterName, null, out wmiSucceeded);
            }
            Dictionary<string, List<string>> dictAdapterConfigs = GetAdapterConfigs(adapterName);
            List<string> results;
            if (!dictAdapterConfigs.TryGetValue(adapterName, out results))
            {
                wmiSucceeded = true;
                return null;
            }
            return GetAdapterSettings(adapterName, dictAdapterConfigs[adapterName], out wmiSucceeded);
        }

        /// <summary>
        /// On the netsh path, adapterConfig must hold the lines of this adapter's section; null or
        /// empty gives null with wmiSucceeded true. wmiSucceeded reports only whether
        /// WMIUtil.GetAdapterSettings returned a value; parse errors are logged and do not change
        /// it.
        /// </summary>
        public static NetworkAdapterSettings GetAdapterSettings(string adapterName, List<string> adapterConfig, out bool wmiSucceeded)
        {
            if (!Win32Utility.isWin7)
            {
                if (adapterConfig == null || adapterConfig.Count == 0)
                {
                    wmiSucceeded = true;
                    return null;
                }
            }

            NetworkAdapterSettings settings = new NetworkAdapterSettings(adapterName);

            // The WMI identity fields are copied first so that both paths below start from them;
            // if WMI fails, these fields stay as the constructor left them.
            NetworkAdapterSettings wmiSettings = WMIUtil.GetAdapterSettings(adapterName);
            wmiSucceeded = wmiSettings != null;
            if (wmiSettings != null)
            {
                settings.AdapterName = wmiSettings.AdapterName;
                settings.MACAddress = wmiSettings.MACAddress;
                settings.AdapterGUID = wmiSettings.AdapterGUID;
                settings.InterfaceMetric = wmiSettings.InterfaceMetric;
            }

            if (Win32Utility.isWin7)
            {
                // A failed registry read drops the whole result, including any WMI data already
                // copied.
                if (!GetAdapterSettingsFromRegistry(adapterName, settings))
                {
                    return null;
                }
            }

            else   // pre-Win7
            {

                string enable;
                // EnableDHCP becomes true only for the exact text "Yes", so "No" or anything else
                // gives false. If the label is not found, EnableDHCP keeps its prior value and the
                // error is logged.
                if (GetValue(adapterConfig, "DHCP enabled:", out enable))
                {
                    settings.EnableDHCP = enable == "Yes";
                }
                else
                {
                    systemLog.Error("Couldn't get DHCP setting for " + adapterName);
                }

                // With DHCP on, the addresses and gateways are taken from WMI, not from the netsh
                // text; if WMI failed, both lists stay as the constructor left them.
                if (settings.EnableDHCP)
                {
                    if (wmiSettings != null)
                    {
                        settings.IPEntries = wmiSettings.IPEntries;
                        settings.GatewayEntries = wmiSettings.GatewayEntries;
                    }
                }
                else
                {
                    List<string> ips = new List<string>();
                    GetList(adapterConfig, "IP Address:", ips);
                    // Each address is paired with the mask at the same index, so the text must
                    // list at least as many masks as addresses.
                    List<string> masks = GetSubnetMasks(adapterConfig);
                    if (ips.Count == 0)
                    {
                        systemLog.Error("Couldn't get IP address for " + adapterName);
                    }
                    for (int i = 0; i < ips.Count; i++)
                    {
                        settings.IPEntries.Add(new IPEntry(ips[i], masks[i]));
                    }

                    // get Gateway info
                    List<string> gateways = new List<string>();
                    GetList(adapterConfig, "Default Gateway:", gateways);
                    List<string> metrics = new List<string>();
                    if (Win32Utility.isWin7)
                    {
                        GetList(adapterConfig, "Gateway Metric:", metrics);
                    }
                    else
                    {
                        GetList(adapterConfig, "GatewayMetric:", metrics);
                    }
                    for (int i = 0; i < gateways.Count; i++)
                    {
                        // The gateway and metric lists are paired by index, and int.Parse throws
                        // on a metric that is not a number, which ends this method with that
                        // exception.
                        settings.GatewayEntries.Add(new GatewayEntry(gateways[i], int.Parse(metrics[i])));
                    }
                }

                List<string> servers = new List<string>();
                if (settings.EnableDHCP)
                {
                    // Under DHCP, if static DNS lines are present, DNS was set by hand, so
                    // EnableDHCPForDNS is false. Otherwise the DHCP-supplied servers are read.
                    // GetList returns true only when it found values.
                    if (GetList(adapterConfig, "Statically Configured DNS Servers:", servers))
                    {
                        settings.EnableDHCPForDNS = false;
                    }
                    else
                    {
                        settings.EnableDHCPForDNS = true;
                        GetList(adapterConfig, "DNS servers configured through DHCP:", servers);
                    }
                }
                else
                {
                    settings.EnableDHCPForDNS = false;
                    GetList(adapterConfig, "Statically Configured DNS Servers:", servers);
                }
                if (servers.Count >= 1)
                {
                    // A lone "None" entry means no servers and becomes an empty list. When no
                    // entries were found at all, DNSSearchPath is left as it was and only an error
                    // is logged.
                    if (servers.Count == 1 && servers[0] == "None")
                    {
                        settings.DNSSearchPath = new List<string>();
                    }
                    else
                    {
                        settings.DNSSearchPath = servers;
                    }
                }
                else
                {
                    systemLog.Error("Couldn't list DNS servers for " + adapterName);
                }

                List<string> results = new List<string>();
                // Both WINS fields start empty so that they stay empty when no WINS label is
                // found.
                settings.WINSPrimaryServer = "";
                settings.WINSSecondaryServer = "";
                bool listOk;
                if (settings.EnableDHCP)
                {
                    listOk = GetList(adapterConfig, "WINS servers configured through DHCP:", results);
                }
                else
                {
                    listOk = GetList(adapterConfig, "Statically Configured WINS Servers:", results);
                }
                if (listOk)
                {
                    // "None" in the first slot leaves the primary empty, but a second entry, if
                    // present, is still taken as the secondary.
                    if (results.Count >= 1 && results[0] != "None")    // will be of size 1 if explicitly set to zero
                    {
                        settings.WINSPrimaryServer = results[0];
                    }
                    if (results.Count >= 2)
                    {
                        settings.WINSSecondaryServer = results[1];  // do we ever have more than 2 ???
                    }
                }
            }

            // These four fields come only from WMI on both paths. On failure, the DNS domain and
            // NetBT fall back to "" and Disable, and the two registration flags are left
            // untouched.
            if (wmiSettings != null)
            {
                settings.DNSDomain = wmiSettings.DNSDomain;
                settings.DNSRegEnabled = wmiSettings.DNSRegEnabled;
                settings.DNSDomainRegEnabled = wmiSettings.DNSDomainRegEnabled;
                settings.NetBT = wmiSettings.NetBT;
            }
            else
            {
                settings.DNSDomain = "";
                settings.NetBT = NetworkAdapterSettings.NetBIOSTCPSetting.Disable;
                systemLog.Error("Couldn't retrieve DNS domain and NetBT setting for " + adapterName + ", using defaults");
            }
            return settings;
        }

        /// <summary>
        /// Looks through the subkeys of the network class key and returns the name of the first
        /// subkey whose Connection\Name value equals adapterName (ordinal, case-sensitive ==).
        /// Returns null when none matches. The result names the Tcpip and NetBT interface keys used
        /// elsewhere.
        /// </summary>
        private static string GetAdapterGUID(string adapterName)
        {
            string guid = null;
            string[] keyNames;
            using (RegistryKey networkKey = Registry.LocalMachine.OpenSubKey(
                        @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}"))
            {
                keyNames = networkKey.GetSubKeyNames();
                foreach (string s in keyNames)
                {
                    using (RegistryKey key = networkKey.OpenSubKey(s + @"\Connection"))
                    {
                        // Subkeys that have no Connection key are skipped.
                        if (key == null)
                        {
                            continue;
                        }

                        string name = (string)key.GetValue("Name");
                        if (name == adapterName)
                        {
                            guid = s;
                            break; // exit the foreach
                        }
                    }
                }
            }
            return guid;
        }        

        /// <summary>
        /// Fills settings from the Tcpip interface key named by the adapter GUID. Returns false
        /// when the GUID or that key is missing. A missing NetBT key still returns true, with the
        /// WINS fields left as they were.
        /// </summary>
        private static bool GetAdapterSettingsFromRegistry(string adapterName, NetworkAdapterSettings settings)
        {
            string guid = GetAdapterGUID(adapterName);
            if (guid == null)
            {
                return false;
            }

            using (RegistryKey interfaceKey = Registry.LocalMachine.OpenSubKey(
                        @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + guid))
            {
                if (interfaceKey == null)
                {
                    systemLog.Error("Couldn't find interface key for " + adapterName);
                    return false;
                }

                string[] ips = (string[])interfaceKey.GetValue("IPAddress");
                string[] masks = (string[])interfaceKey.GetValue("SubnetMask");

                if (ips != null && ips.Length > 0 && masks != null && masks.Length > 0) // static IP
                {
                    settings.EnableDHCP = false;
                    
                    for (int i = 0; i < ips.Length; i++)
                    {
                        settings.IPEntries.Add(new IPEntry(ips[i], masks[i]));
                    }

                    string[] gateways = (string[])interfaceKey.GetValue("DefaultGateway");
                    string[] metrics = (string[])interfaceKey.GetValue("DefaultGatewayMetric");
                    // If either the gateway list or the metric list is missing, both are emptied,
                    // so no gateways are added.
                    if (gateways == null || metrics == null)
                    {
                        gateways = new string[0];
                        metrics = new string[0];
                    }

                    for (int i = 0; i < gateways.Length; i++)
                    {
                        // A pair that fails to parse is logged and skipped, so the remaining
                        // gateways are still read.
                        try
                        {
                            settings.GatewayEntries.Add(new GatewayEntry(gateways[i], int.Parse(metrics[i])));
                        }
                        catch
                        {
                            systemLog.Error("Unable to parse GatewayEntries. i=" + i + ";gws=" + gateways[i] + "; metrics=" + metrics[i]);
                        }
                    }
                }
                else
                {
                    settings.EnableDHCP = true;

                    // Under DHCP the registry holds one address and one mask as plain strings.
                    // Each DHCP gateway is given the fixed metric 1.
                    string ip = (string)interfaceKey.GetValue("DhcpIPAddress");
                    string mask = (string)interfaceKey.GetValue("DhcpSubnetMask");
                    if (ip == null || mask == null)
                    {
                        systemLog.Error("Couldn't get IP address for " + adapterName);
                    }
                    else
                    {
                        settings.IPEntries.Add(new IPEntry(ip, mask));
                        string[] gateways = (string[])interfaceKey.GetValue("DhcpDefaultGateway");
                        if (gateways != null)
                        {
                            foreach (string gw in gateways)
                            {
                                settings.GatewayEntries.Add(new GatewayEntry(gw, 1));
                            }
                        }
                    }
                }

                settings.DNSSearchPath = new List<string>();
                // A non-empty NameServer means static DNS; otherwise DhcpNameServer is tried. If
                // both are empty, DNSSearchPath stays empty and EnableDHCPForDNS keeps its prior
                // value.
                string servers = (string)interfaceKey.GetValue("NameServer");
                if (servers != null && servers.Length > 0)
                {
                    settings.EnableDHCPForDNS = false;
                }
                else
                {
                    servers = (string)interfaceKey.GetValue("DhcpNameServer");
                    if (servers != null && servers.Length > 0)
                        settings.EnableDHCPForDNS = true;
                }

                if (servers != null && servers.Length > 0)
                {
                    string[] toks = servers.Split(new char[] { ',', ' ' });

                    foreach (string tok in toks)
                    {
                        settings.DNSSearchPath.Add(tok);
                    }
                }
            }

            // The NetBT interface key is named "Tcpip_" followed by the same GUID.
            using(RegistryKey interfaceKey = Registry.LocalMachine.OpenSubKey(
                        @"SYSTEM\CurrentControlSet\services\NetBT\Parameters\Interfaces\Tcpip_" + guid))
            {
                if (interfaceKey == null)
                {
                    systemLog.Error("Couldn't find NetBT info for " + adapterName);
                    return true;
                }

                string[] wins = (string[])interfaceKey.GetValue("NameServerList");
                // When NameServerList is absent, the WINS fields keep whatever they held; when it
                // is present, missing slots become "".
                if (wins != null)
                {
                    if (wins.Length > 0)
                    {
                        settings.WINSPrimaryServer = wins[0];
                    }
                    else
                        settings.WINSPrimaryServer = "";
                    if (wins.Length > 1)
                    {
                        settings.WINSSecondaryServer = wins[1];
                    }
                    else
                        settings.WINSSecondaryServer = "";
                }
            }
            return true;
        }

        private static List<string> GetSubnetMasks(List<string> adapterConfig)
        {
            List<string> subnetMasks = new List<string>();
            if (Win32Utility.isWin7)
            {
                List<string> masks = new List<string>();
                GetList(adapterConfig, "Subnet Prefix:", masks);
                foreach (string mask in masks)
                {
                    const string TOKEN = "mask ";
                    int pos1 = mask.IndexOf(TOKEN);
                    int pos2 = mask.LastIndexOf(')');
                    if (pos1 != -1 && pos2 != -1)
                    {
                        pos1 += TOKEN.Length;
                        subnetMasks.Add(mask.Substring(pos1, pos2 - pos1));
                    }
                    else
                    {
                        subnetMasks.Add("0.0.0.0");
                        systemLog.Error("Couldn't parse subnet prefix: " + mask);
                    }
                }
            }
            else
            {
                GetList(adapterConfig, "SubnetMask:", subnetMasks);
            }
            return subnetMasks;
        }

        /// <summary>
        /// Switches the address first and then WINS to DHCP. It stops at the first nonzero exit
        /// code and returns false, so WINS is left untouched when the address step fails.
        /// </summary>
        public static bool EnableDHCP(string adapterName)
        {
            List<string> results = new List<string>();
            int rc = Win32Utility.ExecuteCommand("netsh",
                          "interface ip set address name=\"" + QuotedArg(adapterName) + "\" source=dhcp", results);
            if (rc != 0)
            {
                systemLog.Error("Error setting IP to DHCP for " + adapterName + ": " + rc);
                return false;
            }
            rc = Win32Utility.ExecuteCommand("netsh",
                          "interface ip set wins name=\"" + QuotedArg(adapterName) + "\" source=dhcp", results);
            if (rc != 0)
            {
                systemLog.Error("Error setting WINS to DHCP for " + adapterName + ": " + rc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 on success, or the first nonzero netsh exit code. ipEntries must hold at least
        /// one entry. The order is fixed: registry flag, set the first address (replacing existing
        /// ones), add the rest, set the first gateway (netsh path only), then add the remaining
        /// gateways.
        /// </summary>
        public static int EnableStatic(string adapterName, IList<IPEntry> ipEntries, IList<GatewayEntry> gatewayEntries)
        {
            // make sure the adapter is set to static in the registry (otherwise the netsh will fail)
            string guid = GetAdapterGUID(adapterName);
            // When no GUID is found, the registry step is skipped without a log entry and the
            // netsh calls still run.
            if (guid != null)
            {
                using (RegistryKey interfaceKey = Registry.LocalMachine.OpenSubKey(
                            @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + guid, true))
                {
                    if (interfaceKey != null)
                    {
                        // The key is opened writable (second argument true), so this needs write
                        // access under HKLM.
                        interfaceKey.SetValue("EnableDHCP", (int)0);
                    }
                    else
                    {
                        systemLog.Error("Couldn't find interface key for " + adapterName);
                    }
                }
            }

            List<string> results = new List<string>();
            int rc = Win32Utility.ExecuteCommand("netsh",
                          "interface ip set address"
                          + " name=\"" + QuotedArg(adapterName) + "\""
                          + " source=static"
                          + " addr=" + PlainArg(ipEntries[0].IPAddress)
                          + " mask=" + PlainArg(ipEntries[0].SubnetMask), results);
            if (rc != 0)
            {
                // ApplyNetworkSettings looks for exactly -1001 in the returned code to decide
                // whether to revert, so this code must be passed back unchanged.
                if (rc == -1001)
                {
                    systemLog.Error("Error setting IP " + ipEntries[0].IPAddress + " for " + adapterName + ": " + rc + " (Probable IP conflict)");
                }
                else
                {
                    systemLog.Error("Error setting IP " + ipEntries[0].IPAddress + " for " + adapterName + ": " + rc);
                }
                return rc;
            }

            // add remaining IPs
            for (int i = 1; i < ipEntries.Count; i++)
            {
                // Each further address uses "add address", so it joins the first one instead of
                // replacing it; a failure stops the loop and returns that code, leaving the
                // addresses added so far in place.
                IPEntry ipEntry = ipEntries[i];
                results = new List<string>();
                rc = Win32Utility.ExecuteCommand("netsh", "interface ip add address"
                                  + " name=\"" + QuotedArg(adapterName) + "\""
                                  + " addr=" + PlainArg(ipEntry.IPAddress)
                                  + " mask=" + PlainArg(ipEntry.SubnetMask), results);
                if (rc != 0)
                {
                    systemLog.Error("Error setting IP " + ipEntry.IPAddress + " for " + adapterName + ": " + rc);
                    return rc;
                }
            }

            results = new List<string>();

            // On the netsh path, the first gateway is set through "set address ... gateway=",
            // which replaces any existing one; no gateway, or an empty first one, gives "none".
            // With isWin7 set this step is skipped and every gateway goes through the add loop.
            if (!Win32Utility.isWin7)
            {
                string cmd = "interface ip set address name=\"" + QuotedArg(adapterName) + "\" source=static gateway=";
                if (gatewayEntries.Count == 0 || String.IsNullOrEmpty(gatewayEntries[0].Gateway))
                {
                    cmd += "none";  // Deletes the default gateway without needing to specify the gateway address.
                }
                else
                {
                    cmd += PlainArg(gatewayEntries[0].Gateway) + " gwmetric=" + gatewayEntries[0].Metric;
                }

                // Set first gateway. 
                rc = Win32Utility.ExecuteCommand("netsh", cmd, results);
                if (rc != 0)
                {
                    systemLog.Error("Error setting gateway for " + adapterName + ": " + rc);
                    return rc;
                }
            }

            // For three gateways, the netsh path adds gateways[1] and gateways[2] here, while the
            // isWin7 path adds all three.
            int start = Win32Utility.isWin7 ? 0 : 1;  // since first one was already processed by netsh statement
            // add remaining gateways
            for (int i = start; i < gatewayEntries.Count; i++)
            {
                GatewayEntry gatewayEntry = gatewayEntries[i];
                results = new List<string>();
                rc = Win32Utility.ExecuteCommand("netsh", "interface ip add address"
                                  + " name=\"" + QuotedArg(adapterName) + "\""
                                  + " gateway=" + PlainArg(gatewayEntry.Gateway)
                                  + " gwmetric=" + gatewayEntry.Metric, results);
                if (rc != 0)
                {
                    systemLog.Error("Error adding gateway for " + adapterName + ": " + rc);
                    return rc;
                }
            }

            return 0;
        }

        /// <summary>
        /// One netsh call that hands DNS to DHCP with register=PRIMARY; a nonzero exit code is
        /// logged and gives false.
        /// </summary>
        public static bool EnableDHCPDNS(string adapterName)
        {
            List<string> results = new List<string>();
            int rc = Win32Utility.ExecuteCommand("netsh",
                          "interface ip set dns name=\"" + QuotedArg(adapterName) + "\" source=dhcp register=PRIMARY", results);
            if (rc != 0)
            {
                systemLog.Error("Error setting DNS to DHCP for " + adapterName + ": " + rc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty list, or an empty first entry, clears the servers with addr=none. Otherwise the
        /// first server replaces the list and each later one is added with index i+1, which keeps
        /// the order: [A, B, C] gives A set, B at index=2, C at index=3. The first failure returns
        /// false and leaves the earlier servers applied.
        /// </summary>
        public static bool EnableStaticDNS(string adapterName, IList<string> dnsServers)
        {
            int rc;
            List<string> results;

            if (dnsServers.Count == 0 ||  String.IsNullOrEmpty(dnsServers[0]))
            {
                results = new List<string>();
                rc = Win32Utility.ExecuteCommand("netsh",
                              "interface ip set dns"
                              + " name=\"" + QuotedArg(adapterName) + "\""
                              + " source=static"
                              + " addr=none"
                              + " register=PRIMARY", results);
                if (rc != 0)
                {
                    systemLog.Error("Error clearing DNS search path for " + adapterName + ": " + rc);
                    return false;
                }
            }
            else
            {
                results = new List<string>();
                string args = "interface ip set dns"
                            + " name=\"" + QuotedArg(adapterName) + "\""
                            + " source=static"
                            + " addr=" + PlainArg(dnsServers[0])
                            + " register=PRIMARY";
                if (Win32Utility.isWin7)
                {
                    args += " validate=no";
                }
                rc = Win32Utility.ExecuteCommand("netsh", args, results);
                if (rc != 0)
                {
                    systemLog.Error("Error setting DNS search path for " + adapterName + ": " + rc);
                    return false;
                }

                for (int i = 1; i < dnsServers.Count; i++)
                {
                    results = new List<string>();
                    args = "interface ip add dns"
                                      + " name=\"" + QuotedArg(adapterName) + "\""
                                      + " addr=" + PlainArg(dnsServers[i])
                                      + " index=" + (i + 1);
                    if (Win32Utility.isWin7)
                    {
                        args += " validate=no";
                    }
                    rc = Win32Utility.ExecuteCommand("netsh", args, results);
                    if (rc != 0)
                    {
                        systemLog.Error("Error setting DNS search path for " + adapterName + ": " + rc);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only the exact empty string clears WINS; a null primary takes the set path. The
        /// secondary is added at index 2 only when it is non-empty, and it is ignored when the
        /// primary is "".
        /// </summary>
        public static bool SetWINSServers(string adapterName, string primary, string secondary)
        {
            List<string> results;
            int rc;
            if (primary == "")
            {
                results = new List<string>();
                rc = Win32Utility.ExecuteCommand("netsh",
                              "interface ip set wins name=\"" + QuotedArg(adapterName) + "\" source=static addr=none", results);
                if (rc != 0)
                {
                    systemLog.Error("Error setting WINS for " + adapterName + ": " + rc);
                    return false;
                }
            }
            else
            {
                results = new List<string>();
                rc = Win32Utility.ExecuteCommand("netsh",
                              "interface ip set wins name=\"" + QuotedArg(adapterName) + "\" source=static addr=" + PlainArg(primary), results);
                if (rc != 0)
                {
                    systemLog.Error("Error setting WINS for " + adapterName + ": " + rc);
                    return false;
                }
                if (!string.IsNullOrEmpty(secondary))
                {
                    results = new List<string>();
                    rc = Win32Utility.ExecuteCommand("netsh",
                                  "interface ip add wins name=\"" + QuotedArg(adapterName) + "\" addr=" + PlainArg(secondary) + " index=2", results);
                    if (rc != 0)
                    {
                        systemLog.Error("Error setting WINS for " + adapterName + ": " + rc);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the trimmed text after the label on the first line where the label is found at
        /// an index above 0; a label at the very start of a line is not matched. On a miss, value
        /// is "" and the result is false.
        /// </summary>
        private static bool GetValue(List<string> results, string valName, out string value)
        {
            foreach (string s in results)
            {
                int pos = s.IndexOf(valName);
                if (pos > 0)
                {
                    value = s.Substring(pos + valName.Length).Trim();
                    return true;
                }
            }
            value = "";
            return false;
        }

        public static bool GetList(List<string> results, string valName, List<string> values)
        {
            int i = 0;
            while (i < results.Count)
            {
                // skip tokens
                while (i < results.Count && !results[i].Contains(valName))
                {
                    ++i;
                }
                if (i == results.Count)
                {
                    break;
                }

                int pos = results[i].IndexOf(valName);
                values.Add(results[i].Substring(pos + valName.Length).Trim());
                ++i;

                // Any continuation line that contains a colon, such as an IPv6 address, ends the
                // list.
                while (i < results.Count && !results[i].Contains(":"))
                {
                    values.Add(results[i].Trim());
                    ++i;
                }
            }

            return values.Count != 0;
        }

        /// <summary>
        /// Parses "route print" output section by section. The outputs are never null, and
        /// defaultGateway is "" when none is found. Any exception is logged and swallowed, and the
        /// outputs keep whatever had been parsed up to that point.
        /// </summary>
        public static void GetNetworkRoutes(out List<string> interfaceList, out List<NetworkRoute> activeRoutes, 
                                            out List<NetworkRoute> persistentRoutes, out string defaultGateway)
        {
            interfaceList = new List<string>();
            activeRoutes = new List<NetworkRoute>();
            persistentRoutes = new List<NetworkRoute>();
            defaultGateway = "";

            try
            {
                List<string> results = new List<string>();
                Win32Utility.ExecuteCommand("route", "print", results);

                if (systemLog.IsDebugEnabled)
                {
                    StringBuilder sb = new StringBuilder("Network routes:\n");
                    foreach (string s in results)
                    {
                        // At debug level, each output line is logged wrapped as the text
                        // results.Add("...").
                        sb.Append("results.Add(\""+s+"\");\n");
                    }
                    systemLog.Debug(sb);
                }

                int i = 0;
                while (i < results.Count && !results[i].StartsWith("Interface List"))
                {
                    ++i;
                }
                // Steps past the "Interface List" header line itself.
                ++i;

                while (i < results.Count && !results[i].StartsWith("==="))
                {
                    interfaceList.Add(results[i]);
                    ++i;
                }
                while (!results[i].StartsWith("Network Destination"))
                {
                    ++i;
                }
                ++i;


                string[] toks;
                while (i < results.Count && !(results[i].StartsWith("Default Gateway:") || results[i].StartsWith("===")))
                {
                    toks = System.Text.RegularExpressions.Regex.Split(results[i], "\\s+");
                    if (toks.Length != 6)
                    {
                        systemLog.Error("# Error parsing routing information: " + results[i]);
                        break;
                    }
                    activeRoutes.Add(new NetworkRoute(toks[1], toks[2], toks[3], toks[4], toks[5], "", false));
                    ++i;
                }

                if (results[i].StartsWith("Default Gateway:"))
                {
                    toks = System.Text.RegularExpressions.Regex.Split(results[i], "\\s+");
                    if (toks.Length == 3)
                    {
                        defaultGateway = toks[2];
                    }
                    else
                    {
                        systemLog.Error("# Error parsing gateway information: " + results[i]);
                    }
                }
                while (i < results.Count && !results[i].StartsWith("Persistent Routes:"))
                {
                    ++i;
                }
                // Skips the "Persistent Routes:" line and the column header line after it.
                i += 2;
                while (i < results.Count && !(results[i].StartsWith("===") || results[i].StartsWith("IPv6 Route Table")))
                {
                    toks = System.Text.RegularExpressions.Regex.Split(results[i], "\\s+");
                    if (toks.Length < 5)
                    {
                        systemLog.Error("# Error parsing routing information: " + results[i]);
                        break;
                    }
                    // Persistent rows carry one column fewer, so the fourth argument is given as
                    // "" and toks[4] moves to the fifth.
                    persistentRoutes.Add(new NetworkRoute(toks[1], toks[2], toks[3], "", toks[4], "", true));
                    ++i;
                }
            }
            catch (Exception ex)
            {
                systemLog.Error("# Exception while parsing route information", ex);
            }
        }

        /// <summary>
        /// Clears the persistent routes.  (Except for the default route 0.0.0.0 on Windows.)
        /// </summary>
        public static void ClearPersistentRoutes()
        {
            List<string> interfaceList, results;
            List<NetworkRoute> activeRoutes, persistentRoutes;
            string defaultGateway;
            GetNetworkRoutes(out interfaceList, out activeRoutes, out persistentRoutes, out defaultGateway);

            // Each persistent route is deleted in turn; a failure is logged with the first output
            // line of route and the loop goes on.
            foreach (NetworkRoute route in persistentRoutes)
            {
                // Don't delete the gateway setting (0.0.0.0)
                if (!Win32Utility.isLinux && route.Dest == "0.0.0.0")
                {
                    continue;
                }
                if (!ModifyNetworkRoute(EditRouteCommand.EditTypeEnum.Delete, route, out results))
                {
                    string s = results.Count > 0 ? results[0] : "No error message";
                    systemLog.Error("Error deleting route: "+s+" ("+route.ToString()+")");
                }
            }
        }

        /// <summary>
        /// Returns true only if every step for every adapter succeeded. numWMIFailed counts
        /// adapters whose WMI read failed. changed becomes true once any adapter that differs is
        /// found through WMI. An adapter whose current settings cannot be read sets the result to
        /// false; one that WMI cannot find is skipped without doing so.
        /// </summary>
        public static bool ApplyNetworkSettings(NetworkSettings settings, out int numWMIFailed, out bool changed)
        {
            changed = false;
            bool result = true;

            numWMIFailed = 0;

            foreach (NetworkAdapterSettings newAdapterSettings in settings.AdapterSettings)
            {
                bool adapterCmdNoErrors;
                NetworkAdapterSettings oldNetworkAdapter = GetAdapterSettings(newAdapterSettings.Name, out adapterCmdNoErrors);
                if (!adapterCmdNoErrors)
                {
                    ++numWMIFailed;
                }
                if (oldNetworkAdapter == null)
                {
                    systemLog.Error("Couldn't read current settings for " + newAdapterSettings.Name);
                    result = false;
                    continue;
                }

				// Adapters whose current settings already equal the requested ones get no commands
				// and no audit line.
				if (!(oldNetworkAdapter.Equals(newAdapterSettings)))
				{
					ManagementObject adapter = WMIUtil.FindNetworkAdapter(newAdapterSettings.Name);
					if (adapter == null)
					{
						systemLog.Error("Network adapter not found: " + newAdapterSettings.Name);
						continue;
					}

					ManagementObject config;
					config = WMIUtil.FindNetworkAdapterConfiguration(adapter);

					changed = true;

					// try the new static IP address configuration.  
					// if there is a conflict with an IP on the network (because someone set one manually), 
					// restore the old configuration
					bool tryOldSettings = false;
					bool dhcpApplied = false;
					string msg = "";
					// Runs at most twice: once with the new settings and, after a -1001 result,
					// once more with the old settings copied into newAdapterSettings. That copy
					// changes the caller's object, so the later steps and the audit line use the
					// old values.
					while (true)
					{
						msg = "Applying settings for " + newAdapterSettings.Name + "(";

						// netsh is skipped when the adapter is already on DHCP and this is not the
						// revert pass. dhcpApplied then makes the static-only steps below (DNS
						// domain, DNS registration, WINS) be skipped.
						if (newAdapterSettings.EnableDHCP)
						{
							// If Enable=true and was previously false
							if (oldNetworkAdapter.EnableDHCP && !tryOldSettings)
							{
								//Skip code below
							}
							else if (!EnableDHCP(newAdapterSettings.Name))
							{
								result = false;
							}
							msg += "DHCP enabled";
							dhcpApplied = true;

							break;
						}

						// For a static setup, EnableViaDHCP is replaced with Enable in the
						// caller's object before it is applied through WMI.
						if (newAdapterSettings.NetBT == NetworkAdapterSettings.NetBIOSTCPSetting.EnableViaDHCP)
						{
							systemLog.Error("Changing invalid NetBIOS setting to Enable");
							newAdapterSettings.NetBT = NetworkAdapterSettings.NetBIOSTCPSetting.Enable;
						}

						int rc = EnableStatic(newAdapterSettings.Name, newAdapterSettings.IPEntries, newAdapterSettings.GatewayEntries);
						if (rc != 0)
						{
							result = false;
						}
						// Any code other than -1001, including 0, ends the loop. A first -1001
						// triggers the revert; a second -1001 is logged and ends the loop.
						if (rc != -1001)  // IP Address conflict
						{
							break;
						}
						else
						{
							if (tryOldSettings)
							{
								systemLog.Error("Failed to revert settings");
								break;
							}
							else
							{
								systemLog.Error("Attempting to revert " + newAdapterSettings.Name + " to old settings...");
								// Set it back to the old IP
								newAdapterSettings.CopySettings(oldNetworkAdapter);
								tryOldSettings = true;
							}
						}
					}

					// Address, DNS-domain, registration and WINS steps that apply only when DHCP
					// was not chosen.
					if (!dhcpApplied)
					{
						foreach (IPEntry ipEntry in newAdapterSettings.IPEntries)
						{
							msg += "IP=" + ipEntry.IPAddress + ", mask=" + ipEntry.SubnetMask;
						}
						foreach (GatewayEntry gatewayEntry in newAdapterSettings.GatewayEntries)
						{
							msg += ", gateway=" + gatewayEntry.Gateway + "(" + gatewayEntry.Metric + ")";
						}

						if (!WMIUtil.SetDNSDomain(config, newAdapterSettings.DNSDomain))
						{
							result = false;
						}

						msg += ",DNS Domain=" + newAdapterSettings.DNSDomain;

						if (!WMIUtil.SetDynamicDNSRegistration(config, newAdapterSettings.DNSRegEnabled, newAdapterSettings.DNSDomainRegEnabled))
						{
							result = false;
						}

						msg += ",DNSReg=" + newAdapterSettings.DNSRegEnabled + ",DNSDomReg=" + newAdapterSettings.DNSDomainRegEnabled;

						if (!SetWINSServers(newAdapterSettings.Name, newAdapterSettings.WINSPrimaryServer, newAdapterSettings.WINSSecondaryServer))
						{
							result = false;
						}

						if (string.IsNullOrEmpty(newAdapterSettings.WINSPrimaryServer))
						{
							msg += ",WINS=Disabled";
						}
						else
						{
							msg += ",WINS servers(" + newAdapterSettings.WINSPrimaryServer + ',' + newAdapterSettings.WINSSecondaryServer + ')';
						}
					}

                    // The DNS server steps run on both the DHCP and static paths.
                    if (newAdapterSettings.EnableDHCPForDNS)
                    {
                        if (!EnableDHCPDNS(newAdapterSettings.Name))
                        {
                            result = false;
                        }
                        msg += ", DNS=DHCP";
                    }
                    else
                    {
                        if (!EnableStaticDNS(newAdapterSettings.Name, newAdapterSettings.DNSSearchPath))
                        {
                            result = false;
                        }
                        msg += ", DNS Search(";
                        foreach (string host in newAdapterSettings.DNSSearchPath)
                        {
                            msg += ',' + host;
                        }
                        msg += ')';
                    }

                    if (!WMIUtil.SetInterfaceMetric(config, newAdapterSettings.InterfaceMetric))
                    {
                        result = false;
                    }

                    msg += ",InterfaceMetric=" + newAdapterSettings.InterfaceMetric;

                    // The NetBT enum value is cast to uint and passed to WMI unchanged.
                    if (!WMIUtil.SetTcpipNetbios(config, (uint)newAdapterSettings.NetBT))
                    {
                        result = false;
                    }
                    msg += ",TcpipNetbios=" + newAdapterSettings.NetBT + ')';
                    // The audit line is written even when some steps failed; failures show only in
                    // result and systemLog.
                    auditLog.Info(msg);
                }
            }
            return result;
        }


        public static bool ModifyNetworkRoute(EditRouteCommand.EditTypeEnum editType, NetworkRoute route, out List<string> results)
        {
            results = new List<string>();
            string cmd;
            switch(editType)
            {
                case EditRouteCommand.EditTypeEnum.Add:
                    cmd = "ADD ";
                    break;
                case EditRouteCommand.EditTypeEnum.Change:
                    cmd = "CHANGE ";
                    break;
                case EditRouteCommand.EditTypeEnum.Delete:
                    cmd = "DELETE ";
                    break;
                default:
                    systemLog.Error("# Unknown route edit: "+editType);
                    return false;
            }

            if (route.Persistent)
            {
                cmd += "-p ";
            }

            cmd += PlainArg(route.Dest) + " MASK " + PlainArg(route.Mask) + " " + PlainArg(route.NextHop); 
            if (editType != EditRouteCommand.EditTypeEnum.Delete)
            {
                cmd += " METRIC " + PlainArg(route.Metric);
            }
            if (!String.IsNullOrEmpty(route.NetInterface))
            {
                cmd += " IF " + PlainArg(route.NetInterface);
            }

            Win32Utility.ExecuteCommand("route", cmd, results);

            if (Win32Utility.isWin7)
            {
                return results.Count == 1 && results[0] == " OK!";
            }

            return results.Count == 0;
        }

        /// <summary>
        /// Makes a value safe to place between double quotes on a command line.
        /// </summary>
        private static string QuotedArg(string value)
        {
            // Removes every double quote so the value cannot end the surrounding quotes early;
            // null is returned as null.
            return value == null ? null : value.Replace("\"", "");
        }

        /// <summary>
        /// Makes a value safe to place unquoted on a command line (a single token).
        /// </summary>
        private static string PlainArg(object value)
        {
            return System.Text.RegularExpressions.Regex.Replace(Convert.ToString(value), "[^A-Za-z0-9.:%_\\-]", "");
        }

        #endregion
    }
    #endregion
}
