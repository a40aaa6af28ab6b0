/*
 * Describes a traceroute diagnostic through its host, name resolution, hop limit and per-hop
 * timeout, which are read from and exported to an XML element with invariant number formatting.
 * GetCommand logs the run and returns the tracert program name. GetArgs builds that program's
 * argument line from the same settings, passing the host through SafeHost first.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo {
    public class TracertCommandInfo : DiagnosticCommandInfo {
        public bool ResolveNames { get; set; } = true;
        public int MaxHops { get; set; } = 30;
        public override bool LongOperation {
            // Treats the worst case, in which every hop waits the full timeout, as the duration:
            // 30 hops at 1000 milliseconds gives 30000, which is compared against LongTime.
            get { return (MaxHops * Timeout > LongTime.TotalMilliseconds); }
        }

        public TracertCommandInfo() { }

        public TracertCommandInfo(string host, bool resolveNames, int maxHops, int timeout) {
            Host = host;
            ResolveNames = resolveNames;
            MaxHops = maxHops;
            Timeout = timeout;
        }

        public TracertCommandInfo(XmlElement elem) {
            Host = elem.GetAttribute("Host");
            // bool.Parse and int.Parse throw when an attribute is missing or malformed, so a bad
            // element fails construction.
            ResolveNames = bool.Parse(elem.GetAttribute("ResolveNames"));
            MaxHops = int.Parse(elem.GetAttribute("MaxHops"), CultureInfo.InvariantCulture);
            Timeout = int.Parse(elem.GetAttribute("Timeout"), CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement res = base.Export(doc);
            res.SetAttribute("Type", "Tracert");
            res.SetAttribute("Host", Host);
            res.SetAttribute("ResolveNames", ResolveNames.ToString());
            res.SetAttribute("MaxHops", MaxHops.ToString(CultureInfo.InvariantCulture.NumberFormat));
            res.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return res;
        }

        public override string GetCommand() {
            systemLog.Info("Executing command: traceroute");
            auditLog.Info("Executing command: traceroute");
            return "tracert";
        }

        public override string GetArgs() {
            string result = "";

            if (!ResolveNames) {
                result += "-d ";
            }
            // Example: ResolveNames false, MaxHops 30, Timeout 500 and host a.b give "-d -h 30 -w
            // 500 a.b".
            result += "-h " + MaxHops.ToString()
                + " -w " + Timeout.ToString()
                + " " + SafeHost();
            return result;
        }

        // Keeps only characters that can appear in a host name or IP address.
        private string SafeHost() {
            // A null or empty host is returned as it is.
            if (string.IsNullOrEmpty(Host)) {
                return Host;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in Host) {
                if (char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == ':' || c == '_' || c == '%') {
                    sb.Append(c);
                }
            }
            // Leading hyphens are trimmed so that the filtered host cannot be read as a tracert
            // option.
            return sb.ToString().TrimStart('-');
        }
    }
}
