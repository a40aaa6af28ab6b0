using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Object to keep track of the system restore point associated with
    /// the valreNo installation.
    /// </summary>
    public class SystemRestorePointInfo : IXMLExportable
    {
        /// <summary>
        /// Description string used when the restore point is created.
        /// Used to find the version created by the traffic manager.
        /// </summary>
        public const String tManagerRestorePoint = "My Restore Point";

        /// <summary>
        /// System specified description of the restore point
        /// </summary>
        public String Description;
        /// <summary>
        /// System specified creation time for the restore point
        /// </summary>
        public String CreationTime;

        /// <summary>
        /// Constructor
        /// </summary>
        public SystemRestorePointInfo(String desc, String creationTime)
        {
            Description = desc;
            CreationTime = creationTime;
        }

        /// <summary>
        /// Construct from XML
        /// </summary>
        public SystemRestorePointInfo(IXmlElement elem)
        {
            // The attribute names must match those written by Export. CreationTime is kept exactly
            // as the system's string and is never parsed.
            Description = elem.GetAttribute("Description");
            CreationTime = elem.GetAttribute("CreationTime");
        }

        /// <summary>
        /// Export to XML
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            // The element name and attribute names form the XML format read back by the element
            // constructor.
            IXmlElement xmlRec = doc.CreateElement("SystemRestorePointInfo");
            xmlRec.SetAttribute("Description", Description);
            xmlRec.SetAttribute("CreationTime", CreationTime);
            return xmlRec;
        }
    }
}
