/*
 * Describes an ipconfig-style diagnostic whose arguments are given whole by the caller and
 * round-tripped through the CmdInfo element under Type IPConfig.
 */
using System;
using log4net;
using System.Xml;
using System.Net.NetworkInformation;

namespace SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo
{
    public class IPConfigCommandInfo : DiagnosticCommandInfo
    {
        public string Args
        {
            get;
            set;
        }

        public override bool LongOperation
        {
            //short running command
            get { return false; }
        }

        public IPConfigCommandInfo()
        {
        }

        public IPConfigCommandInfo(string args)
        {
            Args = args;
        }

        public IPConfigCommandInfo(XmlElement elem)
        {
            Args = elem.GetAttribute("Args");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmdInfo = base.Export(doc);
            cmdInfo.SetAttribute("Type", "IPConfig");
            cmdInfo.SetAttribute("Args", Args);
            return cmdInfo;
        }

        public override string GetCommand()
        {
            // The program is chosen at call time from the running platform: nmcli on Unix,
            // ipconfig otherwise. Each call writes the choice to both the system and the audit
            // log, so calling GetCommand twice logs twice.
            string cmd = Environment.OSVersion.Platform == PlatformID.Unix ? "nmcli" : "ipconfig";
            DiagnosticCommandInfo.systemLog.Info("Executing command: " + cmd);
            DiagnosticCommandInfo.auditLog.Info("Executing command: " + cmd);
            return cmd;
        }

        public override string GetArgs()
        {
            return Args;
        }
    }
}
