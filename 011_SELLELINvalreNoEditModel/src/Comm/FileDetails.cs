using System;
using System.Globalization;
using System.IO;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;


namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Details of a file when responding to file commands
    /// </summary>
    public class FileDetails : IXMLExportable
    {

        /// <summary>
        /// The name of the file
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The last time the file was modified
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// The current size of the file
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Construct an empty set of file details
        /// </summary>
        public FileDetails()
        {
        }

        /// <summary>
        /// Construct a new set of file details
        /// </summary>
        /// <param name="name">Filename</param>
        /// <param name="lastModified">Last file write time.</param>
        /// <param name="size">Current file size</param>
        public FileDetails(string name, DateTime lastModified, long size)
        {
            FileName = name;
            LastModified = lastModified;
            FileSize = size;
        }

        #region Serialization
        /// <summary>
        /// Constructor based on an XML serialized representation of the file details
        /// </summary>
        /// <param name="elem">Serialized representation.</param>
        public FileDetails(XmlElement elem)
        {
            // A missing Name attribute gives an empty file name rather than null.
            FileName = elem.GetAttribute("Name");
            // Ticks are stored as decimal strings. Try the invariant format first
            // and fall back to parsing a date string if it fails.
            string lastModified = elem.GetAttribute("LastModified");
            try
            {
                // Export writes LastModified as DateTime.Ticks, so this is the normal path. Any
                // value that is not a tick count falls through to DateTime.Parse, which uses the
                // current culture. An empty or unparsable attribute fails both and throws from
                // DateTime.Parse.
                LastModified = new DateTime(Int64.Parse(lastModified, CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                LastModified = DateTime.Parse(lastModified);
                // ok, so it wasn't a decimal string..
            }
            // Size is required; Int64.Parse throws if it is missing or non-numeric.
            FileSize = Int64.Parse(elem.GetAttribute("Size"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Serialize these details to an XmlElement
        /// </summary>
        /// <param name="doc">XmlDocument for creating elements</param>
        /// <returns>XmlElement containing the serialization of these details</returns>
        public XmlElement Export(XmlDocument doc)
        {
            XmlElement logElem = doc.CreateElement("File");
            logElem.SetAttribute("Name", FileName);
            // Ticks count 100 ns units, so one second is 10,000,000. Kind is not stored, so a Utc
            // or Local value comes back as Unspecified.
            logElem.SetAttribute("LastModified", LastModified.Ticks.ToString(CultureInfo.InvariantCulture.NumberFormat));
            logElem.SetAttribute("Size", FileSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return logElem;
        }
        #endregion
    }
}
