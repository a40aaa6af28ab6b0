/*
 * Response listing available time zone names together with the current zone and a daylight-saving
 * auto-update flag. It converts to and from XML with one Zone child per name.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class ListTimeZonesResponse:CommandResponse
    {
        public string CurrentTimeZone;
        public bool AutoUpdateDST;
        public IList<string> TimeZones = new List<string>();

        public ListTimeZonesResponse(int cmdId, IEnumerable<string> zones, string curZone, bool autoUpdateDST)
            : base(cmdId, CommandStatus.ListedTimeZones)
        {
            CurrentTimeZone = curZone;
            AutoUpdateDST = autoUpdateDST;
            // The names are copied into this object's own list, so the sequence is enumerated once
            // here and later changes to the caller's collection do not show.
            foreach (string zone in zones)
            {
                TimeZones.Add(zone);
            }
        }

        public ListTimeZonesResponse(IXmlElement elem)
            : base(elem)
        {
            CurrentTimeZone = elem.GetAttribute("CurrentTimeZone");
            // Export writes "True" or "False" and TryParse accepts either case, so the flag
            // round-trips. A missing or unreadable value reads as false.
            if (!bool.TryParse(elem.GetAttribute("AutoUpdateDST"), out AutoUpdateDST))
            {
                AutoUpdateDST = false;
            }
            IXmlNodeList nl = elem.SelectNodes("Zone");
            foreach (IXmlElement zoneElem in nl)
            {
                TimeZones.Add(zoneElem.GetAttribute("Name"));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListTimeZonesResponse");
            elem.SetAttribute("CurrentTimeZone", CurrentTimeZone);
            elem.SetAttribute("AutoUpdateDST", AutoUpdateDST.ToString());
            foreach (string zone in TimeZones)
            {
                IXmlElement zoneElem = doc.CreateElement("Zone");
                zoneElem.SetAttribute("Name", zone);
                elem.AppendChild(zoneElem);
            }

            return elem;
        }
    }
}
