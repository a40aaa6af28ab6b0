/*
 * Describes a pathping diagnostic. The hop limit, name resolution, query count, period, per-reply
 * timeout and target host are held as properties. They are round-tripped through the CmdInfo
 * element under Type PathPing and turned into a flag string by GetArgs.
 */
using System;
using log4net;
using System.Xml;
using System.Net.NetworkInformation;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo
{
    public class PathPingCommandInfo : DiagnosticCommandInfo
    {
        public bool ResolveNames
        {
            get;
            set;
        } = true;
        public int MaxHops
        {
            get;
            set;
        } = 30;

        public int NumQueries
        {
            get;
            set;
        } = 10;

        public int Period
        {
            get;
            set;
        } = 1000;

        public override bool LongOperation
        {
            //long running command
            get { return true; }
        }

        public PathPingCommandInfo()
        {
            // Replaces the base default of 4000 only in this parameterless constructor; the other
            // two constructors set Timeout explicitly.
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

        /// <summary>
        /// Every attribute is required: GetAttribute yields an empty string for a missing one,
        /// which Boolean.Parse and Int32.Parse reject with a FormatException. ResolveNames accepts
        /// the "True"/"False" text that Export writes.
        /// </summary>
        public PathPingCommandInfo(XmlElement elem)
        {
            Host = elem.GetAttribute("Host");
            ResolveNames = Boolean.Parse(elem.GetAttribute("ResolveNames"));
            MaxHops = Int32.Parse(elem.GetAttribute("MaxHops"), CultureInfo.InvariantCulture);
            Timeout = Int32.Parse(elem.GetAttribute("Timeout"), CultureInfo.InvariantCulture);
            Period = Int32.Parse(elem.GetAttribute("Period"), CultureInfo.InvariantCulture);
            NumQueries = Int32.Parse(elem.GetAttribute("NumQueries"), CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmdInfo = base.Export(doc);
            cmdInfo.SetAttribute("Type", "PathPing");
            cmdInfo.SetAttribute("Host", Host);
            cmdInfo.SetAttribute("ResolveNames", ResolveNames.ToString());
            cmdInfo.SetAttribute("MaxHops", MaxHops.ToString(CultureInfo.InvariantCulture.NumberFormat));
            cmdInfo.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            cmdInfo.SetAttribute("Period", Period.ToString(CultureInfo.InvariantCulture.NumberFormat));
            cmdInfo.SetAttribute("NumQueries", NumQueries.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return cmdInfo;
        }

        public override string GetCommand()
        {
            DiagnosticCommandInfo.systemLog.Info("Executing privileged command: mtr");
            DiagnosticCommandInfo.auditLog.Info("Executing privileged command: mtr");
            return "pathping";
        }

        public override string GetArgs()
        {
            // With the defaults and host "hostA" this builds "-h 30 -p 1000 -q 10 -w 3000 hostA".
            // Setting ResolveNames to false inserts " -n" after the hop count. A host rejected by
            // SafeHost leaves the string ending in a space.
            string args = "-h " + MaxHops.ToString();

            if (!ResolveNames)
            {
                args += " -n";
            }

            args
                += " -p " + Period.ToString()
                + " -q " + NumQueries.ToString()
                + " -w " + Timeout.ToString()
                + " " + SafeHost(Host);

            return args;
        }
    }
}
