/*
 * Reads and writes watchdog thread settings as XML. WatchdogThreads holds one WatchdogThread for
 * each WatchdogThread child element. Each WatchdogThread carries its attributes and a nested
 * WatchdogStatsConfig built from a StatsConfig child. Each class's Export writes the element shape
 * its XML constructor reads, so a loaded list can be saved and reloaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    public class WatchdogThread : EvriRoUtils.IXMLExportable
    {
        public string Name;
        public bool UsesSystemLimit;
        public string SystemLimit;
        public string Type;
        public string Units;
        public int RateMultiplier;
        public WatchdogStatsConfig wdCfg;

        public WatchdogThread(XmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            string txt = elem.GetAttribute("UsesSystemLimit");
            // A missing UsesSystemLimit or RateMultiplier attribute leaves the field at false or
            // 0. Text that is present must parse, or Boolean.Parse or Int32.Parse throws.
            if (!String.IsNullOrEmpty(txt))
            {
                UsesSystemLimit = Boolean.Parse(txt);
            }
            SystemLimit = elem.GetAttribute("SystemLimit");
            Type = elem.GetAttribute("Type");
            Units = elem.GetAttribute("Units");
            txt = elem.GetAttribute("RateMultiplier");
            if (!String.IsNullOrEmpty(txt))
            {
                RateMultiplier = Int32.Parse(txt);
            }
            // SelectSingleNode returns null when there is no StatsConfig child.
            // WatchdogStatsConfig accepts null and then holds no periodic stats.
            XmlElement wdStatsConfig = (XmlElement)elem.SelectSingleNode("StatsConfig");
            wdCfg = new WatchdogStatsConfig(wdStatsConfig);
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement result = doc.CreateElement("WatchdogThread");

            result.SetAttribute("Name", Name);
            // bool.ToString writes "True" or "False", which Boolean.Parse accepts on reload.
            result.SetAttribute("UsesSystemLimit", UsesSystemLimit.ToString());
            result.SetAttribute("SystemLimit", SystemLimit);
            result.SetAttribute("Type", Type);
            result.SetAttribute("Units", Units);
            result.SetAttribute("RateMultiplier", RateMultiplier.ToString());

            result.AppendChild(wdCfg.Export(doc));

            return result;
        }

    }

    public class WatchdogStatsConfig
    {
        public bool wantPeriodicStats;
        public List<ushort> statRates = new List<ushort>();

        public WatchdogStatsConfig(XmlElement elem)
        {
            // With a null element, both fields keep their defaults: periodic stats off and no
            // rates.
            if (elem != null)
            {
                string stats = elem.GetAttribute("wantPeriodicStats");

                wantPeriodicStats = (EvriRoUtils.StringUtility.IsEmpty(stats.Trim())) ? false : Boolean.Parse(stats);

                // StatDef rates are read only when periodic stats are wanted. A blank Ratio is
                // skipped, and a value outside 0 to 65535 makes ushort.Parse throw.
                if (wantPeriodicStats)
                {
                    foreach (XmlElement def in elem.SelectNodes("StatDef"))
                    {
                        string rate = def.GetAttribute("Ratio");

                        if (!EvriRoUtils.StringUtility.IsEmpty(rate.Trim()))
                        {
                            statRates.Add(ushort.Parse(rate));
                        }
                    }
                }
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement wdConfig = doc.CreateElement("StatsConfig");

            wdConfig.SetAttribute("wantPeriodicStats", wantPeriodicStats.ToString());

            // Rates are written only while wantPeriodicStats is true. This matches the
            // constructor, which ignores StatDef elements otherwise.
            if (wantPeriodicStats)
            {
                foreach (ushort rate in statRates)
                {
                    int stat = rate;

                    XmlElement def = doc.CreateElement("StatDef");
                    
                    def.SetAttribute("Ratio", stat.ToString());
                    wdConfig.AppendChild(def);
                }
            }

            return wdConfig;
        }
    }

    public class WatchdogThreads : EvriRoUtils.IXMLExportable
    {
        public Dictionary<string, WatchdogThread> WDThreads = new Dictionary<string, WatchdogThread>();

        public WatchdogThreads()
        {
        }

        public WatchdogThreads(XmlElement elem)
        {
            foreach (XmlElement wdElement in elem.SelectNodes("WatchdogThread"))
            {
                WatchdogThread wd = new WatchdogThread(wdElement);
                // Entries are keyed by Name through the indexer, so a later element with the same
                // name replaces an earlier one instead of throwing.
                WDThreads[wd.Name] = wd;
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("WatchdogThreadList");

            foreach (WatchdogThread wd in WDThreads.Values)
            {
                elem.AppendChild(wd.Export(doc));
            }
            return elem;
        }
    }
}
