/*
 * Base type for diagnostic command descriptions that are turned into a program name plus an
 * argument string and that travel as a CmdInfo XML element. Export creates the bare element, and
 * each subclass adds a Type attribute and its own fields. CreateInfo reads that Type back and
 * picks the matching subclass constructor. Subclasses share the Timeout default, the 15 second
 * LongTime threshold, Host, the SafeHost filter and the two loggers.
 */
using System;
using log4net;
using System.Xml;
using System.Net.NetworkInformation;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo
{
    public abstract class DiagnosticCommandInfo : IXMLExportable
    {
        /// <summary>
        /// Equals 15000 milliseconds; PingCommandInfo compares its total expected wait against this
        /// value.
        /// </summary>
        public readonly TimeSpan LongTime = TimeSpan.FromSeconds(15.0);

        /// <summary>
        /// Defaults to 4000 unless a subclass or caller changes it; Ping and PathPing put it after
        /// their -w flag.
        /// </summary>
        public int Timeout
        {
            get;
            set;
        } = 4000;

        public abstract bool LongOperation
        {
            get;
        }

        protected DiagnosticCommandInfo()
        {
        }

        public virtual XmlElement Export(XmlDocument doc)
        {
            XmlElement cmdInfo = doc.CreateElement("CmdInfo");
            return cmdInfo;
        }

        public static DiagnosticCommandInfo CreateInfo(XmlElement elem)
        {
            string type = elem.GetAttribute("Type");
            DiagnosticCommandInfo newInstance;
            // Dispatch works only on the exact Type strings written by the subclasses' Export
            // methods. A missing Type attribute reads as an empty string and ends in the
            // exception, like any unknown value.
            switch (type)
            {
                case "Ping":
                    newInstance = new PingCommandInfo(elem);
                    break;
                case "Tracert":
                    newInstance = new TracertCommandInfo(elem);
                    break;
                case "PathPing":
                    newInstance = new PathPingCommandInfo(elem);
                    break;
                case "CWBPing":
                    newInstance = new CWBPingCommandInfo(elem);
                    break;
                case "IPConfig":
                    newInstance = new IPConfigCommandInfo(elem);
                    break;
                default:
                    throw new Exception("Unknown CmdInfo type: " + type);
            }
            return newInstance;
        }

        public abstract string GetCommand();
        public abstract string GetArgs();
        public string Host
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the host unchanged if it is a plain host name or address, otherwise an empty string,
        /// so that it cannot add options or further arguments to a command line.
        /// </summary>
        protected static string SafeHost(string host)
        {
            // Null or empty is passed back unchanged. For example, "host-a.local" is kept, while
            // "-t" and "a b" both become empty, because of the leading dash and the space.
            if (String.IsNullOrEmpty(host)) return host;
            if (host.StartsWith("-")) return String.Empty;
            foreach (char c in host)
            {
                if (!Char.IsLetterOrDigit(c) && c != '.' && c != '-' && c != ':' && c != '_' && c != '%')
                {
                    return String.Empty;
                }
            }
            return host;
        }

        public static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
        public static readonly ILog auditLog = LogManager.GetLogger("AuditLog");
    }
}
