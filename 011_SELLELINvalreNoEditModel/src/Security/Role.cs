/*
 * Represents a role as a name, a display name, a predefined flag and a list of permission names,
 * and converts it to and from a Role XML element whose Permission children carry only a Name
 * attribute. The XML constructor and Export mirror each other, so a role written by Export reads
 * back with the same values. Six predefined roles are exposed as shared static instances.
 */
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;


namespace SELLELIN.valreNo.EditModel.Security
{
    public class Role : IXMLExportable
    {
        public string Name;
        public string DisplayName { get; set; }

        /// <summary>
        /// Stays false unless it is set by the three-argument constructor or by a non-empty
        /// Predefined attribute.
        /// </summary>
        public bool IsPredefined;

        /// <summary>
        /// Holds permission names, not Permission objects; the initializer keeps the list non-null
        /// whichever constructor runs.
        /// </summary>
        public IList<string> Permissions = new List<string>();

        public Role(string name, string displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        public Role(string name, string displayName, bool isPredefined)
            : this(name, displayName)
        {
            this.IsPredefined = isPredefined;
        }

        public Role(XmlElement elem)
        {
            this.Name = elem.GetAttribute("Name");
            this.DisplayName = elem.GetAttribute("DisplayName");
            string predefAttr = elem.GetAttribute("Predefined");
            // GetAttribute returns an empty string when the attribute is absent, which leaves the
            // flag false; text other than true or false makes bool.Parse throw.
            if (!string.IsNullOrEmpty(predefAttr))
            {
                this.IsPredefined = bool.Parse(predefAttr);
            }

            XmlNodeList permList = elem.SelectNodes("Permission");
            foreach (XmlElement permElem in permList)
            {
                this.Permissions.Add(permElem.GetAttribute("Name"));
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement roleElem = doc.CreateElement("Role");
            roleElem.SetAttribute("Name", this.Name);
            roleElem.SetAttribute("DisplayName", this.DisplayName);
            // The attribute is written only for true, which matches the reader's default of false
            // when it is missing.
            if (this.IsPredefined)
                roleElem.SetAttribute("Predefined", this.IsPredefined.ToString());
            foreach (string perm in Permissions)
            {
                XmlElement permElem = doc.CreateElement("Permission");
                permElem.SetAttribute("Name", perm);
                roleElem.AppendChild(permElem);
            }
            return roleElem;
        }

        public static readonly Role ADMIN = new Role("AdminRole", "Administrator", true);
        public static readonly Role OPEN = new Role("OpenRole", "Project Viewer", true);
        public static readonly Role EDIT = new Role("EditRole", "Project Editor", true);
        public static readonly Role EDIT_DEVTREE = new Role("DevEditRole", "Automation Editor", true);
        public static readonly Role ITADMIN = new Role("ITAdminRole", "IT/Network Administrator", true);
        public static readonly Role RUN = new Role("RunRole", "Start/Stop All Projects", true);
    }
}
