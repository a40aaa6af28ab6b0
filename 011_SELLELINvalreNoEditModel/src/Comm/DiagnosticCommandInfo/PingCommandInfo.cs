/*
 * Describes a ping diagnostic with a host, a message count and a per-message timeout. It is
 * round-tripped through the CmdInfo element under Type Ping and turned into "-n count -w timeout
 * host" by GetArgs.
 */
using System;
using log4net;
using System.Xml;
using System.Net.NetworkInformation;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo
{
    public class PingCommandInfo : DiagnosticCommandInfo
    {
        public int NumMessages
        {
            get;
            set;
        } = 4;

        public override bool LongOperation
        {
            // Compares the worst-case wait, count times timeout in milliseconds, with LongTime's
            // 15000. The defaults give 4 × 4000 = 16000 and count as long, while 3 messages at
            // 4000 give 12000 and do not.
            get { return NumMessages * this.Timeout > this.LongTime.TotalMilliseconds; }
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

        public PingCommandInfo(XmlElement elem)
        {
            Host = elem.GetAttribute("Host");
            NumMessages = Int32.Parse(elem.GetAttribute("NumMessages"), CultureInfo.InvariantCulture);
            Timeout = Int32.Parse(elem.GetAttribute("Timeout"), CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmdInfo = base.Export(doc);
            cmdInfo.SetAttribute("Type", "Ping");
            cmdInfo.SetAttribute("Host", Host);
            cmdInfo.SetAttribute("NumMessages", NumMessages.ToString(CultureInfo.InvariantCulture.NumberFormat));
            cmdInfo.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return cmdInfo;
        }

        public override string GetCommand()
        {
            DiagnosticCommandInfo.systemLog.Info("Executing privileged command: ping");
            DiagnosticCommandInfo.auditLog.Info("Executing privileged command: ping");
            return "ping";
        }

        public override string GetArgs()
        {
            // The host goes through SafeHost; count 4, timeout 4000 and host "hostA" give "-n 4 -w
            // 4000 hostA".
            return "-n " + NumMessages.ToString() + " -w " + Timeout.ToString() + " " + SafeHost(Host);
        }
    }
}
