/*
 * Holds a restore point's description and creation time as strings and round-trips them through
 * the Description and CreationTime attributes of a SystemRestorePointInfo XML element.
 */
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    public class SystemRestorePointInfo : EvriRoUtils.IXMLExportable
    {
        public const string tManagerRestorePoint = "My Restore Point";

        public string Description;
        public string CreationTime;

        public SystemRestorePointInfo(string desc, string creationTime)
        {
            Description = desc;
            CreationTime = creationTime;
        }

        public SystemRestorePointInfo(XmlElement elem)
        {
            // GetAttribute returns an empty string for a missing attribute, so an element lacking
            // either attribute yields empty fields, not null.
            Description = elem.GetAttribute("Description");
            CreationTime = elem.GetAttribute("CreationTime");
        }

        public System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement ret = doc.CreateElement("SystemRestorePointInfo");
            ret.SetAttribute("Description", Description);
            ret.SetAttribute("CreationTime", CreationTime);
            return ret;
        }
    }
}
