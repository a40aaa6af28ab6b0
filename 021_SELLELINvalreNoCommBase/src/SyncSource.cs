/*
 * Describes one time source: an SNTP server, a device path and a timeout that defaults to 15000,
 * stored as attributes of a SynchSource element. Only Timeout raises PropertyChanged when set.
 * TimeSyncSettings reads these elements, clones them and joins their server names into a peer
 * string.
 */
using System;
using System.Globalization;

using SELLELIN.Tools;
using System.ComponentModel;

namespace SELLELIN.valreNo.CommBase
{
    public class SyncSource : IXMLExportable, ICloneable, INotifyPropertyChanged
    {
        private string sntpServer;

        public string SNTPServer
        {
            get { return sntpServer; }
            set { sntpServer = value; }
        }
        private string  devPath;

        public string DevPath
        {
            get { return devPath; }
            set { devPath = value; }
        }
        private int timeout = 15000;

        public int Timeout
        {
            get { return timeout; }
            set
            {
                timeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        public SyncSource()
        {
        }

        public SyncSource(IXmlElement elem)
        {
            SNTPServer = elem.GetAttribute("_SynchSNTP");
            DevPath = elem.GetAttribute("_SynchDev");

            int tmp = int.Parse(elem.GetAttribute("_SynchMsTo"), CultureInfo.InvariantCulture);
            // Zero or negative values are replaced by the default: "0" or "-5" give 15000, while
            // "3000" stays 3000. A missing or non-numeric attribute still makes int.Parse throw.
            Timeout = tmp > 0 ? tmp : 15000;
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement item = doc.CreateElement("SynchSource");
            // Server and device attributes are omitted when null or empty; the timeout is always
            // written.
            if (!String.IsNullOrEmpty(SNTPServer))
            {
                item.SetAttribute("_SynchSNTP", SNTPServer);
            }
            if (!String.IsNullOrEmpty(DevPath))
            {
                item.SetAttribute("_SynchDev", DevPath);
            }
            item.SetAttribute("_SynchMsTo", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            
            return item;
        }

        public virtual object Clone()
        {
            // Shallow copy of two strings and an int, so edits to the clone don't reach the
            // original, though PropertyChanged handlers are copied along.
            return MemberwiseClone(); 
        }
        #region bindingsupport
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
