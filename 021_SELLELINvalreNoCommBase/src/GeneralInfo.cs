/*
 * Holds four free-text descriptive strings for the appliance. Export writes them as attributes of
 * a "GeneralInfo" element. The XML constructor reads back the same four names with no parsing, so
 * the pair round-trips the values as they are.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class GeneralInfo : SELLELIN.Tools.IXMLExportable
    {
        public string Name;
        public string Description;
        public string Location;
        public string Contact;

        public GeneralInfo() { }

        public GeneralInfo(string name, string description, string location, string contact)
        {
            this.Name = name;
            this.Description = description;
            this.Location = location;
            this.Contact = contact;
        }

        /// <summary>
        /// Each attribute is copied verbatim; nothing is checked or converted.
        /// </summary>
        public GeneralInfo(IXmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            Description = elem.GetAttribute("Description");
            Location = elem.GetAttribute("Location");
            Contact = elem.GetAttribute("Contact");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("GeneralInfo");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("Description", Description);
            elem.SetAttribute("Location", Location);
            elem.SetAttribute("Contact", Contact);
            return elem;
        }
    }
}
