/*
 * Lets a client ask the server for the time zones installed on its machine and for the zone it is
 * using now, and carries the answer back as XML. Execute reads TimeZoneInfo.GetSystemTimeZones
 * into two parallel lists, one of display names and one of ids. It then builds a
 * ListTimeZonesResponse from those lists plus the local zone's display name and daylight-saving
 * flag. The response copies both lists, finds the current zone's id by matching display names, and
 * round-trips everything through Export and its XmlElement constructor. The two lists must stay
 * index-aligned: id i belongs to name i.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ListTimeZonesCommand : Command
    {
        /// <summary>
        /// Both lists are static, so every instance shares them and each Execute clears and refills
        /// them; the response adds the entries to its own lists rather than keeping these.
        /// </summary>
        public static List<string> zones = new List<string>();
        public static List<string> ids = new List<string>();

        public ListTimeZonesCommand() { }

        public ListTimeZonesCommand(XmlElement elem) : base(elem) { }

        public override XmlElement Export(XmlDocument doc)
        {
            var elem = base.Export(doc);
            // The Type attribute marks the element as this command class; the base Export supplies
            // the rest.
            elem.SetAttribute("Type", "ListTimeZonesCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Anybody can ask for a list of time zones.
            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Get the list of time zones available on the server PC.
            zones.Clear();
            ids.Clear();
            // The name and the id are added in the same iteration, which keeps index i in both
            // lists pointing at the same zone.
            foreach (TimeZoneInfo timeZone in TimeZoneInfo.GetSystemTimeZones())
            {
                zones.Add(timeZone.DisplayName);
                ids.Add(timeZone.Id);
            }
            // Get the time zone that the server is currently using.
            TimeZoneInfo current = TimeZoneInfo.Local;
            // Only the local zone's display name is passed, and the response looks up the matching
            // id itself; SupportsDaylightSavingTime becomes AutoUpdateDST.
            return new ListTimeZonesResponse(CmdId, zones, ids, current.DisplayName, current.SupportsDaylightSavingTime);
        }
    }

    public class ListTimeZonesResponse : CommandResponse
    {
        /// <summary>
        /// CurrentTimeZone holds a display name, not an id.
        /// </summary>
        public string CurrentTimeZone;
        /// <summary>
        /// Stays null when no entry in the name list equals the current zone's display name.
        /// </summary>
        public string CurrentTimeZoneId { get; set; }
        public bool AutoUpdateDST;
        public IList<string> TimeZones = new List<string>();
        public IList<string> TimeZoneIds = new List<string>();

        public ListTimeZonesResponse(int cmdId, IList<string> zones, IList<string> ids, string curZone, bool autoUpdateDST) : 
                                     base(cmdId, CommandStatus.ListedTimeZones)
        {
            CurrentTimeZone = curZone;
            AutoUpdateDST = autoUpdateDST;
            // The loop is driven by the count of zones and reads ids at the same index, so ids
            // needs at least as many entries as zones or ids[i] throws
            // ArgumentOutOfRangeException.
            for (int i=0; i<zones.Count; i++)
            {
                string zone = zones[i];
                string id = ids[i];
                                
                // Build the list of time zones (displaynames and associated ids).
                this.TimeZones.Add(zone);
                this.TimeZoneIds.Add(id);

                // Pick off the id of the current time zone.
                if (zone == curZone)
                {
                    // Later matches overwrite earlier ones, so a repeated display name resolves to
                    // the last id: names [A, B, A] with ids [1, 2, 3] and current zone A give 3.
                    CurrentTimeZoneId = id;
                }
            }
        }

        public ListTimeZonesResponse(XmlElement elem) : base(elem) 
        {
            CurrentTimeZone = elem.GetAttribute("CurrentTimeZone");
            CurrentTimeZoneId = elem.GetAttribute("CurrentTimeZoneId");
            // A missing attribute comes back as an empty string, which TryParse rejects, so
            // AutoUpdateDST falls back to false.
            if (!bool.TryParse(elem.GetAttribute("AutoUpdateDST"), out AutoUpdateDST))
            {
                AutoUpdateDST = false;
            }

            // Import the time zones.
            foreach (XmlElement zoneNode in elem.SelectNodes("TimeZones/Zone"))
            {
                // Names and ids are read in two separate passes; they line up only because Export
                // writes both lists in the same order.
                this.TimeZones.Add(zoneNode.GetAttribute("Name"));
            }
            // Import the time zone ids.
            foreach (XmlElement zoneIdNode in elem.SelectNodes("TimeZoneIds/ZoneId"))
            {
                this.TimeZoneIds.Add(zoneIdNode.GetAttribute("Value"));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            var elem = base.Export(doc);
            elem.SetAttribute("Type", "ListTimeZonesResponse");
            elem.SetAttribute("CurrentTimeZone", CurrentTimeZone);
            elem.SetAttribute("CurrentTimeZoneId", CurrentTimeZoneId);
            elem.SetAttribute("AutoUpdateDST", AutoUpdateDST.ToString());

            // Export the time zones.
            XmlElement zones = doc.CreateElement("TimeZones");
            // Zones are nested under a TimeZones element, which matches the "TimeZones/Zone" path
            // that the XML constructor selects.
            elem.AppendChild(zones);
            foreach (var zone in TimeZones)
            {
                var zoneElm = doc.CreateElement("Zone");
                zoneElm.SetAttribute("Name", zone);
                zones.AppendChild(zoneElm);
            }

            // Export the time zone ids.
            XmlElement zoneIds = doc.CreateElement("TimeZoneIds");
            // Ids get their own container so that "TimeZoneIds/ZoneId" selects only ids.
            elem.AppendChild(zoneIds);
            foreach (var zoneId in TimeZoneIds)
            {
                var zoneIdElm = doc.CreateElement("ZoneId");
                zoneIdElm.SetAttribute("Value", zoneId);
                zoneIds.AppendChild(zoneIdElm);
            }

            return elem;
        }
    }
}
