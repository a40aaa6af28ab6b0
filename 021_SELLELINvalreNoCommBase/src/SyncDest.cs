/*
 * Describes one device that receives the synchronized time: a device path and a timeout, stored as
 * attributes of a SynchDest element, the element name TimeSyncSettings reads back. Only Timeout
 * raises PropertyChanged when set, for UI binding.
 */
using System;
using System.Globalization;

using SELLELIN.Tools;
using System.ComponentModel;

namespace SELLELIN.valreNo.CommBase
{
    public class SyncDest : IXMLExportable, ICloneable, INotifyPropertyChanged
    {
        private string  devPath;

        public string DevPath
        {
            get { return devPath; }
            set { devPath = value; }
        }

        /// <summary>
        /// Time out for syncing the local clock to the SNTP source
        /// </summary>
        private int timeout;

        public int Timeout
        {
            get { return timeout; }
            set
            {
                timeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        public SyncDest()
        { 
        }

        public SyncDest(IXmlElement elem)
        {
            DevPath = elem.GetAttribute("_SynchDev");
            // int.Parse throws if _SynchMsTo is missing or not an integer; unlike SyncSource, no
            // fallback value is applied to zero or negative numbers.
            Timeout = int.Parse(elem.GetAttribute("_SynchMsTo"), CultureInfo.InvariantCulture);
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement item = doc.CreateElement("SynchDest");
            item.SetAttribute("_SynchDev", DevPath);
            item.SetAttribute("_SynchMsTo", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return item;
        }

        public virtual object Clone()
        {
            // Shallow copy of a string and an int, so the clone's values are independent, though
            // it keeps the original's PropertyChanged handlers.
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
