/*
 * Holds clock-synchronization settings: a period between syncs, the sources to take time from and
 * the destinations to apply it to. These are stored as a TimeSynch element whose SynchSource and
 * SynchDest children are handled by SyncSource and SyncDest. BuildPeerString turns the sources
 * into one space-separated string. Clone gives an independent copy with every source and
 * destination cloned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class TimeSyncSettings : IXMLExportable, ICloneable
    {
        /// <summary>
        /// Seconds to wait between syncs
        /// </summary>
        public int SyncPeriod;
        /// <summary>
        /// SNTP source to sync to
        /// SNTP Source Time Server IP Address used to synchronize the computer's clock.
        /// </summary>
        public IList<SyncSource> Sources = new List<SyncSource>();
        /// <summary>
        /// Apply the above synchronized time to these computers. 
        /// Most like this will be the LAN masters and slaves.
        /// </summary>
        public IList<SyncDest> Dests = new List<SyncDest>();

        public TimeSyncSettings()
        {
        }

        public TimeSyncSettings(IXmlElement elem)
        {
            // int.Parse throws if _SynchPeriod is missing or not an integer. Children are read in
            // document order, and Export writes sources first, then destinations.
            SyncPeriod = int.Parse(elem.GetAttribute("_SynchPeriod"), CultureInfo.InvariantCulture);
            IXmlNodeList nodes = elem.SelectNodes("SynchSource");

            foreach (IXmlElement node in nodes)
            {
                Sources.Add(new SyncSource(node));
            }

            nodes = elem.SelectNodes("SynchDest");
            foreach (IXmlElement node in nodes)
            {
                Dests.Add(new SyncDest(node));
            }
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement root = doc.CreateElement("TimeSynch");
            root.SetAttribute("_SynchPeriod", SyncPeriod.ToString(CultureInfo.InvariantCulture.NumberFormat));

            foreach (SyncSource source in Sources)
            {
                root.AppendChild(source.Export(doc));
            }

            foreach (SyncDest dest in Dests)
            {
                root.AppendChild(dest.Export(doc));
            }

            return root;
        }

        public string BuildPeerString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Sources.Count; i++)
            {
                SyncSource source = Sources[i];
                if (i > 0)
                {
                    sb.Append(' ');
                }

                System.Net.IPAddress ignored;

                sb.Append(source.SNTPServer);

                // Entries that don't parse as an IP address get the ",0x1" suffix: an IP literal A
                // followed by a host name B yields "A B,0x1". A null server appends nothing yet
                // still fails TryParse, giving just ",0x1".
                if (!System.Net.IPAddress.TryParse(source.SNTPServer, out ignored))
                {
                    // Host name
                    sb.Append(',');
                    sb.Append("0x1");
                }
            }

            return sb.ToString();
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies SyncPeriod but shares both lists, so each is replaced by a
            // new list of element clones before returning.
            TimeSyncSettings result = MemberwiseClone() as TimeSyncSettings;
            result.Dests = new List<SyncDest>();
            foreach (SyncDest i in Dests)
            {
                result.Dests.Add(i.Clone() as SyncDest);
            }
            result.Sources = new List<SyncSource>();
            foreach (SyncSource i in Sources)
            {
                result.Sources.Add(i.Clone() as SyncSource);
            }
            return result;
        }
    }
}
