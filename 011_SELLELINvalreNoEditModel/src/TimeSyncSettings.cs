/*
 * Holds time synchronization settings: a sync period plus lists of sources and destinations, each
 * read from and written to XML. The XML constructor reads _SynchPeriod and the SynchSource and
 * SynchDest children into the lists. Export writes a TimeSynch element with sources before
 * destinations. BuildPeerString turns the sources into a space-separated peer list, and Clone
 * deep-copies both lists so edits to a clone's entries do not reach the original. SyncSource and
 * SyncDest raise PropertyChanged only for Timeout.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class TimeSyncSettings : EvriRoUtils.IXMLExportable, ICloneable
    {
        public int SyncPeriod;
        /// <summary>
        /// Lists are created at declaration, so both constructors start with empty lists.
        /// </summary>
        public IList<SyncSource> Sources = new List<SyncSource>();
        public IList<SyncDest> Dests = new List<SyncDest>();

        public TimeSyncSettings()
        {   
        }

        public TimeSyncSettings(XmlElement elem)
        {
            // _SynchPeriod is required; int.Parse throws when it is missing (read as an empty
            // string) or not an integer.
            SyncPeriod = int.Parse(elem.GetAttribute("_SynchPeriod"), CultureInfo.InvariantCulture);
            foreach (XmlElement child in elem.SelectNodes("SynchSource"))
            {
                Sources.Add(new SyncSource(child));
            }
            foreach (XmlElement child in elem.SelectNodes("SynchDest"))
            {
                Dests.Add(new SyncDest(child));
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("TimeSynch");
            elem.SetAttribute("_SynchPeriod", SyncPeriod.ToString(CultureInfo.InvariantCulture.NumberFormat));
            foreach (SyncSource child in Sources)
            {
                elem.AppendChild(child.Export(doc));
            }
            foreach (SyncDest child in Dests)
            {
                elem.AppendChild(child.Export(doc));
            }
            return elem;
        }

        /// <summary>
        /// Method to create the string for the base sync settings: "<sntp address 1>,0x1 <sntp address 2>,..."
        /// </summary>
        /// <returns></returns>
        public string BuildPeerString()
        {
            string adrStr = "";
            for (int i = 0; i < Sources.Count; i++)
            {
                SyncSource src = Sources[i];
                if (i > 0)
                    adrStr += " ";
                // Example: an IP literal A followed by a host name H gives "A H,0x1".
                adrStr += src.SntpServer;

                IPAddress ip;
                // A null SntpServer fails TryParse, so a source built with the default constructor
                // contributes only ,0x1.
                if (!IPAddress.TryParse(src.SntpServer, out ip))
                {
                    // We only append the server option if we don't have an IP address.
                    adrStr += ",0x1";
                }
            }
            return adrStr;
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // MemberwiseClone copies SyncPeriod; both list fields are then replaced so the clone
            // shares no list or entry with the original.
            TimeSyncSettings ret = this.MemberwiseClone() as TimeSyncSettings;
            ret.Dests = new List<SyncDest>();
            foreach (SyncDest dest in Dests)
            {
                ret.Dests.Add(dest.Clone() as SyncDest);
            }
            ret.Sources = new List<SyncSource>();
            foreach (SyncSource src in Sources)
            {
                ret.Sources.Add(src.Clone() as SyncSource);
            }
            return ret;
        }

        #endregion
    }

    public class SyncSource : EvriRoUtils.IXMLExportable, ICloneable, INotifyPropertyChanged
    {
        private string _sntpServer;
        private string _devPath;
        private int _timeout;

        /// <summary>
        /// The SntpServer and DevPath setters raise no notification.
        /// </summary>
        public string SntpServer { get { return _sntpServer; } set { _sntpServer = value; } }
        public string DevPath { get { return _devPath; } set { _devPath = value; } }
        public int Timeout 
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        public SyncSource()
        {   
        }

        public SyncSource(XmlElement elem)
        {
            SntpServer = elem.GetAttribute("_SynchSNTP");
            DevPath = elem.GetAttribute("_SynchDev");
            // _SynchMsTo is required; a missing _SynchSNTP or _SynchDev reads as an empty string.
            Timeout = int.Parse(elem.GetAttribute("_SynchMsTo"), CultureInfo.InvariantCulture);
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("SynchSource");
            // Empty values are omitted, and reading them back yields empty strings, so a null
            // server or path comes back as empty.
            if (!string.IsNullOrEmpty(SntpServer))
                elem.SetAttribute("_SynchSNTP", SntpServer);
            if (!string.IsNullOrEmpty(DevPath))
                elem.SetAttribute("_SynchDev", DevPath);
            elem.SetAttribute("_SynchMsTo", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // Shallow copy of string and int fields; the clone also carries the original's
            // PropertyChanged subscribers.
            return this.MemberwiseClone();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }

    public class SyncDest : EvriRoUtils.IXMLExportable, ICloneable, INotifyPropertyChanged
    {
        private string _devPath;
        private int _timeout;

        public string DevPath { get { return _devPath; } set { _devPath = value; } }
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        public SyncDest()
        {
        }

        public SyncDest(XmlElement elem)
        {
            DevPath = elem.GetAttribute("_SynchDev");
            Timeout = int.Parse(elem.GetAttribute("_SynchMsTo"), CultureInfo.InvariantCulture);
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("SynchDest");
            // Unlike SyncSource, the device path is always written, even when empty.
            elem.SetAttribute("_SynchDev", DevPath);
            elem.SetAttribute("_SynchMsTo", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
