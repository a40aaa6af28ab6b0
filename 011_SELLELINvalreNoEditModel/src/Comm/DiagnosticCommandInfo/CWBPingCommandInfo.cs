/*
 * Describes a cwbping diagnostic run whose argument string is supplied whole by the caller, kept
 * in Args and round-tripped through the CmdInfo element under the type name CWBPing.
 */
using System;
using log4net;
using System.Xml;
using System.Net.NetworkInformation;

namespace SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo
{
    public class CWBPingCommandInfo : DiagnosticCommandInfo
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

        public CWBPingCommandInfo()
        {
        }

        public CWBPingCommandInfo(string args)
        {
            Args = args;
        }

        public CWBPingCommandInfo(XmlElement elem)
        {
            Args = elem.GetAttribute("Args");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmdInfo = base.Export(doc);
            cmdInfo.SetAttribute("Type", "CWBPing");
            cmdInfo.SetAttribute("Args", Args);
            return cmdInfo;
        }

        public override string GetCommand()
        {
            return "cwbping";
        }

        /// <summary>
        /// Args is returned exactly as set; Host plays no part in the argument string.
        /// </summary>
        public override string GetArgs()
        {
            return Args;
        }
    }
}
