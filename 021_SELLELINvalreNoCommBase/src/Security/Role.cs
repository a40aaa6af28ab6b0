/*
 * Describes a security role by a name, a display name, a predefined flag and a list of permission
 * names. It loads from and exports to a Role element with one Permission child per name. ADMIN is
 * a static predefined role.
 */
using System.Collections.Generic;

using SELLELIN.Tools;


namespace SELLELIN.valreNo.CommBase.Security
{
    public class Role : IXMLExportable
    {
        /// <summary>
        /// A single shared instance, so any change to its Permissions list is seen by every user of
        /// Role.ADMIN.
        /// </summary>
        public static readonly Role ADMIN = new Role("Administrators", "Administrator", true);
        
        public string Name;
        public string DisplayName { get; set; }
        public bool IsPredefined;
        public IList<string> Permissions = new List<string>();

        public Role(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public Role(string name, string displayName, bool isPredefined): this(name, displayName)
        {
            IsPredefined = isPredefined;
        }

        public Role(IXmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            DisplayName = elem.GetAttribute("DisplayName");
            string predefStr = elem.GetAttribute("Predefined");
            // A missing or empty Predefined attribute leaves IsPredefined false.
            if (!string.IsNullOrEmpty(predefStr))
            {
                IsPredefined = bool.Parse(predefStr);
            }

            IXmlNodeList permElems = elem.SelectNodes("Permission");
            foreach (IXmlElement permElem in permElems)
            {
                 Permissions.Add(permElem.GetAttribute("Name"));
            }
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement roleElem = doc.CreateElement("Role");
            roleElem.SetAttribute("Name", Name);
            roleElem.SetAttribute("DisplayName", DisplayName);
            // Predefined is written only when true, and a false flag round-trips as an absent
            // attribute.
            if (IsPredefined)
            {
                roleElem.SetAttribute("Predefined", IsPredefined.ToString());
            }

            // Permission names are written in list order, the same order in which the XML
            // constructor reads them back.
            foreach (string permission in Permissions)
            {
                IXmlElement permElem = doc.CreateElement("Permission");
                permElem.SetAttribute("Name", permission);                
                roleElem.AppendChild(permElem);
            }
            return roleElem;
        }
    }
}
