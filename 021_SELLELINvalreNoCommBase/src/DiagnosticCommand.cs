/*
 * Wraps one diagnostic description in a command and sends it to the module, which runs it and
 * returns the result. On export, the description becomes a CmdInfo child element whose Type
 * attribute records which subclass wrote it. On import, DiagCommandInfo.CreateInfo reads that
 * attribute back to rebuild the matching subclass. Each subclass gives a program name through
 * GetCommand and an argument string through GetArgs. Each subclass also reports through
 * LongOperation whether its expected run time exceeds LongTime. Permissions stay open except for
 * route arguments that could change the routing table.
 */
using System;
using SELLELIN.Tools;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// On the client side, this is just a regular command, that gets sent to wherever
    /// the requested module is run. The command on the receving end then runs the
    /// diagnostic and returns the result.
    /// </summary>
    public class DiagnosticCommand : Command
    {
        /// <summary>
        /// Export calls CmdInfo.Export directly, so a null CmdInfo there throws a
        /// NullReferenceException.
        /// </summary>
        public DiagCommandInfo CmdInfo;

        #region IXMLExportable Members

        public override string URL
        {
            get { return "/runtime/appliance/networkdiagnosticscommand"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        public DiagnosticCommand(DiagCommandInfo info)
        {
            CmdInfo = info;
        }

        public DiagnosticCommand(IXmlElement elem) : base(elem)
        {
            // This is the element that DiagCommandInfo.Export creates and each subclass fills. Its
            // Type attribute chooses the subclass.
            IXmlElement cmd = elem.SelectSingleNode("CmdInfo") as IXmlElement;
            CmdInfo = DiagCommandInfo.CreateInfo(cmd);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "DiagnosticCommand");
            e.AppendChild(CmdInfo.Export(doc));
            return e;
        }

        /// <summary>
        /// Ping, trace route and the other diagnostics stay open to every user, as the Network
        /// Diagnostics tool is offered to all. A route that only lists the table (no arguments or
        /// the flags -v, -n, -e and -ee, as the Route screen sends) is open too; any other route
        /// arguments (add, del, delete, flush ...) change the routing table, so they take the
        /// network settings' rights: ADMIN or ITADMIN.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // A null Args is treated as empty, and the empty string matches, so it stays open. "-n
            // -e" matches because each flag must be followed by whitespace or the end. "-n-e" or
            // "print" fails the match and needs ADMIN or ITADMIN. Infos that are not route
            // descriptions skip the check and are allowed.
            RouteCommandInfo route = CmdInfo as RouteCommandInfo;
            if (route != null && !Regex.IsMatch(route.Args ?? "", @"^\s*((-v|-n|-e|-ee)(\s+|$))*$"))
                return provider.CheckPermission(username, Security.Permission.ADMIN.Name) ||
                       provider.CheckPermission(username, Security.Permission.ITADMIN.Name);
            return true;
        }

        #endregion
    }

    /// <summary>
    /// This class abstracts the different commands that can be made. Each derived class is responsible
    /// for producing the host command and for reporting whether it expects to
    /// take a long time with its timeout.
    /// </summary>
    public abstract class DiagCommandInfo : IXMLExportable
    {
        /// <summary>
        /// The limit is 15 seconds, which is 15000 when compared against the millisecond products
        /// in the subclasses' LongOperation.
        /// </summary>
        public readonly TimeSpan LongTime = TimeSpan.FromSeconds(15);
        public abstract bool LongOperation { get; }
        public abstract string GetCommand();
        public abstract string GetArgs();
        
        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        private string host;
        /// <summary>
        /// The timeout is in milliseconds, since LongOperation compares it against
        /// LongTime.TotalMilliseconds. Subclasses may override it in their constructors.
        /// </summary>
        private int timeout = 4000;

        protected DiagCommandInfo()
		{
		}

        /// <summary>
        /// Creates only the empty CmdInfo element. Subclasses call this first, then add their Type
        /// and fields. The element name must stay "CmdInfo" for DiagnosticCommand's import to find
        /// it.
        /// </summary>
        public virtual IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = doc.CreateElement("CmdInfo");
            return e;
        }

        /// <summary>
        /// Each case string must equal the Type that the matching subclass's Export writes. Any
        /// other value throws, so a new subclass needs both a case here and a Type in its Export.
        /// </summary>
        public static DiagCommandInfo CreateInfo(IXmlElement elem)
        {
            String type = elem.GetAttribute("Type");
            switch (type)
            {
                case "Ping":
                    return new PingCommandInfo(elem);
                case "Tracert":
                    return new TracertCommandInfo(elem);
                case "PathPing":
                    return new PathPingCommandInfo(elem);
                case "CWBPing":
                    return new CWBPingCommandInfo(elem);
                case "IPConfig":
                    return new IPConfigCommandInfo(elem);
                case "Route":
                    return new RouteCommandInfo(elem);
                default:
                    throw new Exception("Unknown CmdInfo type: " + type);
            }
        }
    }

    /// <summary>
    /// A simple ping command info
    /// </summary>
    public class PingCommandInfo : DiagCommandInfo
    {
        int numMessages = 4;

        public int NumMessages
        {
            get { return numMessages; }
            set { numMessages = value; }
        }

        public override bool LongOperation
        {
            // With the defaults, 4 × 4000 = 16000, which exceeds 15000, so a default ping counts
            // as long. With 3 messages, 3 × 4000 = 12000 does not.
            get { return NumMessages * Timeout > LongTime.TotalMilliseconds; }
        }

        public PingCommandInfo()
        {
        }

        public PingCommandInfo(string host, int numMessages, int timeout)
        {
            Host = host;
            NumMessages = numMessages;
            Timeout = timeout;
        }

        public PingCommandInfo(IXmlElement elem)
        {
            Host = elem.GetAttribute("Host");
            // The invariant culture matches the formatting used by Export. A missing or
            // non-numeric attribute makes int.Parse throw.
            NumMessages = int.Parse(elem.GetAttribute("NumMessages"), System.Globalization.CultureInfo.InvariantCulture);
            Timeout = int.Parse(elem.GetAttribute("Timeout"), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "Ping");
            e.SetAttribute("Host", Host);
            e.SetAttribute("NumMessages", NumMessages.ToString(CultureInfo.InvariantCulture.NumberFormat));
            e.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return e;
        }

        public override string GetCommand()
        {
            return "ping";
        }

        public override string GetArgs()
        {
            // For example, the defaults with host h give "-n 4 -w 4000 h".
            return "-n " + NumMessages + " -w " + Timeout + " " + Host;
        }
    }
    
    /// <summary>
    /// A simple tracert command info
    /// </summary>
    public class TracertCommandInfo : DiagCommandInfo
    {
        bool resolveNames = true;
        int maxHops = 30;

        public bool ResolveNames
        {
            get { return resolveNames; }
            set { resolveNames = value; }
        }

        public int MaxHops
        {
            get { return maxHops; }
            set { maxHops = value; }
        }

        public override bool LongOperation
        {
            // With the defaults, 30 × 4000 = 120000, which exceeds 15000, so a default trace route
            // is long.
            get { return MaxHops * Timeout > LongTime.TotalMilliseconds; }
        }

        public TracertCommandInfo()
        {
        }

        public TracertCommandInfo(string host, bool resolveNames, int maxHops, int timeout)
        {
            Host = host;
            ResolveNames = resolveNames;
            MaxHops = maxHops;
            Timeout = timeout;
        }

        public TracertCommandInfo(IXmlElement elem)
        {
            Host = elem.GetAttribute("Host");
            // bool.Parse accepts the "True" or "False" that bool.ToString writes in Export,
            // ignoring case.
            ResolveNames = bool.Parse(elem.GetAttribute("ResolveNames"));
            MaxHops = int.Parse(elem.GetAttribute("MaxHops"), System.Globalization.CultureInfo.InvariantCulture);
            Timeout = int.Parse(elem.GetAttribute("Timeout"), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "Tracert");
            e.SetAttribute("Host", Host);
            e.SetAttribute("ResolveNames", ResolveNames.ToString());
            e.SetAttribute("MaxHops", MaxHops.ToString(CultureInfo.InvariantCulture.NumberFormat));
            e.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return e;
        }

        public override string GetCommand()
        {
            return "tracert";
        }

        public override string GetArgs()
        {
            // The "-d" flag is added only when names are not resolved. For example, ResolveNames
            // false, 30 hops, 4000 and host h give "-d -h 30 -w 4000 h".
            string s = string.Empty;
            if (!ResolveNames)
                s += "-d ";
            s += "-h " + MaxHops + " -w " + Timeout + " " + Host;
            return s;
        }
    }

    /// <summary>
    /// A simple pathping command info
    /// </summary>
    public class PathPingCommandInfo : DiagCommandInfo
    {
        bool resolveNames = true;
        int maxHops = 30;
        int numQueries = 100;
        int period = 250;

        public bool ResolveNames
        {
            get { return resolveNames; }
            set { resolveNames = value; }
        }

        public int MaxHops
        {
            get { return maxHops; }
            set { maxHops = value; }
        }

        public int NumQueries
        {
            get { return numQueries; }
            set { numQueries = value; }
        }

        public int Period
        {
            get { return period; }
            set { period = value; }
        }

        public override bool LongOperation
        {
            // Always reported as long, whatever the hop, query or period values are.
            get { return true; }
        }

        public PathPingCommandInfo()
        {
            // Only this constructor lowers the timeout from the base default of 4000 to 3000. The
            // other constructors set Timeout explicitly.
            Timeout = 3000;
        }

        public PathPingCommandInfo(string host, bool resolveNames, int maxHops, int timeout, int period, int numQueries)
        {
            Host = host;
            ResolveNames = resolveNames;
            MaxHops = maxHops;
            Timeout = timeout;
            Period = period;
            NumQueries = numQueries;
        }

        public PathPingCommandInfo(IXmlElement elem)
        {
            Host = elem.GetAttribute("Host");
            ResolveNames = bool.Parse(elem.GetAttribute("ResolveNames"));
            MaxHops = int.Parse(elem.GetAttribute("MaxHops"), System.Globalization.CultureInfo.InvariantCulture);
            Timeout = int.Parse(elem.GetAttribute("Timeout"), System.Globalization.CultureInfo.InvariantCulture);
            Period = int.Parse(elem.GetAttribute("Period"), System.Globalization.CultureInfo.InvariantCulture);
            NumQueries = int.Parse(elem.GetAttribute("NumQueries"), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "PathPing");
            e.SetAttribute("Host", Host);
            e.SetAttribute("ResolveNames", ResolveNames.ToString());
            e.SetAttribute("MaxHops", MaxHops.ToString(CultureInfo.InvariantCulture.NumberFormat));
            e.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            e.SetAttribute("Period", Period.ToString(CultureInfo.InvariantCulture.NumberFormat));
            e.SetAttribute("NumQueries", NumQueries.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return e;
        }

        public override string GetCommand()
        {
            return "pathping";
        }

        public override string GetArgs()
        {
            // The order is fixed: hops, optional -n, period, queries, timeout, then host. With the
            // parameterless defaults and ResolveNames false, this gives "-h 30 -n -p 250 -q 100 -w
            // 3000 h".
            string s = "-h " + MaxHops;
            if (!ResolveNames)
                s += " -n";
            s += " -p " + Period + " " +
                "-q " + NumQueries + " " +
                "-w " + Timeout + " " +
                Host;
            return s;
        }
    }

    /// <summary>
    /// Execute a cwbping.exe with the specified options
    /// </summary>
    public class CWBPingCommandInfo : DiagCommandInfo
    {
        /// <summary>
        /// The argument string is passed through verbatim. Nothing here parses or checks it.
        /// </summary>
        string args;

        public string Args
        {
            get { return args; }
            set { args = value; }
        }

        public override bool LongOperation
        {
            // Reported as short regardless of the arguments, so the timeout plays no part here.
            get { return false; }
        }

        public CWBPingCommandInfo()
        {
        }

        public CWBPingCommandInfo(string args)
        {
            this.args = args;
        }

        public CWBPingCommandInfo(IXmlElement elem)
        {
            args = elem.GetAttribute("Args");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "CWBPing");
            e.SetAttribute("Args", args);
            return e;
        }

        public override string GetCommand()
        {
            return "cwbping";
        }

        public override string GetArgs()
        {
            return args;
        }
    }

    /// <summary>
    /// Execute a ipconfig.exe with the specified options
    /// </summary>
    public class IPConfigCommandInfo : DiagCommandInfo
    {
        /// <summary>
        /// The argument string is sent unchanged as the program's arguments.
        /// </summary>
        string args;

        public string Args
        {
            get { return args; }
            set { args = value; }
        }

        public override bool LongOperation
        {
            // Always short, whatever the arguments.
            get { return false; }
        }

        public IPConfigCommandInfo()
        {
        }

        public IPConfigCommandInfo(string args)
        {
            this.args = args;
        }

        public IPConfigCommandInfo(IXmlElement elem)
        {
            args = elem.GetAttribute("Args");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "IPConfig");
            e.SetAttribute("Args", args);
            return e;
        }

        public override string GetCommand()
        {
            return "ipconfig";
        }

        public override string GetArgs()
        {
            return args;
        }
    }

    public class RouteCommandInfo : DiagCommandInfo
    {
        /// <summary>
        /// DiagnosticCommand.CheckPermissions inspects Args, while the module runs GetArgs. Both
        /// read this field, so they must keep returning the same text for the check to cover what
        /// is actually run.
        /// </summary>
        string args;

        public string Args
        {
            get { return args; }
            set { args = value; }
        }

        public override bool LongOperation
        {
            get { return false; }
        }

        public RouteCommandInfo()
        {
        }

        public RouteCommandInfo(string args)
        {
            this.args = args;
        }

        public RouteCommandInfo(IXmlElement elem)
        {
            // This Args value is what CheckPermissions later matches against its list-only
            // pattern.
            args = elem.GetAttribute("Args");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "Route");
            e.SetAttribute("Args", args);
            return e;
        }

        public override string GetCommand()
        {
            return "route";
        }

        public override string GetArgs()
        {
            return args;
        }
    }
}
