/*
 * Requests system event log entries, filtered to a set of source names. A static set of three
 * sources acts as the default and as the whitelist. CheckPermissions rejects a command if any
 * requested source is outside that set. Execute returns the entries that Util.ReadSystemEventLog
 * reads for the requested sources, wrapped in a ReadEventLogResponse. Sources travel as Source
 * child elements with a Name attribute.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ReadEventLogCommand : Command
    {
        /// <summary>
        /// Filled once by the static constructor before first use and shared by every instance.
        /// </summary>
        public static Set<string> DefaultAllowedSources;
        static ReadEventLogCommand()
        {
            DefaultAllowedSources = new Set<string>();
            DefaultAllowedSources.Add("Tcpip");
            DefaultAllowedSources.Add("W32Time");
            DefaultAllowedSources.Add("Dhcp");
        }

        public Set<string> AllowedSources = new Set<string>();

        public int StartIndex;
        public int NumEvents;

        /// <summary>Constructor</summary>
        public ReadEventLogCommand()
        {
            // Without arguments the command asks for exactly the default sources.
            AllowedSources = DefaultAllowedSources;
        }

        /// <summary>Constructor</summary>
        public ReadEventLogCommand(Set<string> allowedSources)
        {
            AllowedSources = allowedSources;
        }

        /// <summary>Constructor</summary>
        public ReadEventLogCommand(XmlElement elem)
            : base(elem)
        {
            // Starts from the empty set created by the field initializer and adds only the listed
            // sources; with no Source children the set stays empty.
            foreach (XmlElement messageElem in elem.SelectNodes("Source"))
            {
                AllowedSources.Add(messageElem.GetAttribute("Name"));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ReadEventLogCommand");
            foreach (string source in AllowedSources)
            {
                XmlElement srcElem = doc.CreateElement("Source");
                srcElem.SetAttribute("Name", source);
                elem.AppendChild(srcElem);
            }
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Every requested source must equal one of the defaults by case-sensitive ==, so
            // {"Tcpip", "Dhcp"} passes and {"tcpip"} fails; an empty set passes.
            foreach (string source in AllowedSources)
            {
                bool known = false;
                foreach (string allowed in DefaultAllowedSources)
                {
                    if (allowed == source)
                        known = true;
                }
                if (!known)
                    return false;
            }
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Only the requested sources are passed to the reader.
            return new ReadEventLogResponse(CmdId, Util.ReadSystemEventLog(AllowedSources));
        }
    }
}
