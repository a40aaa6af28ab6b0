using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;


namespace SELLELIN.valreNo.EditModel.Security
{
    /// <summary>
    /// A named permission. Equality and hashing use only Name, so DisplayName can differ between
    /// equal permissions.
    /// </summary>
    public class Permission : IXMLExportable
    {
        public string Name;
        public string DisplayName;

        public Permission(string name, string displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// A missing attribute yields an empty string, not null.
        /// </summary>
        public Permission(XmlElement elem)
        {
            this.Name = elem.GetAttribute("Name");
            this.DisplayName = elem.GetAttribute("DisplayName");
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement permElem = doc.CreateElement("Permission");
            permElem.SetAttribute("Name", this.Name);
            permElem.SetAttribute("DisplayName", this.DisplayName);
            return permElem;
        }

        public static readonly Permission ADMIN = new Permission("AppAdmin", "Appliance Administration");

        // this permission actually grants access to limited read-only aspects
        public static readonly Permission OPEN = new Permission("Open", "Open");

        // this permission grants edit access for ordinary (user) settings
        public static readonly Permission EDIT = new Permission("Edit", "Edit");

        public static readonly Permission EDIT_DEVTREE =
            new Permission("EditDevTree", "Edit Automation Configuration");

        public static readonly Permission ITADMIN = new Permission("ITAdmin", "Edit IT/Network Settings");

        public static readonly Permission RUN = new Permission("Run", "Start/Stop Objects");


        /// <summary>
        /// there are edit permissions that can be assigned on a per-project basis
        /// e.g., a project editor can edit the maps, triggers, message paths, and endpoints
        /// but cannot touch the dev tree.
        /// the dev tree can be edited fully.
        /// </summary>
        /// <param name="path"> full path of object</param>
        /// <param name="name">permission type (edit, open, etc.)</param>
        /// <returns></returns>
        public static string BuildName(string path, string name)
        {
            // Example: "\\Proj1\\Map1" with "Edit" splits into "", "Proj1", "Map1" and gives
            // "Proj1:Edit". A path without a backslash is used whole. A path with a backslash that
            // does not start with one gives its second segment.
            int i = path.IndexOf('\\');
            if (i == -1) return path + ":" + name;

            return path.Split('\\')[1] + ":" + name; // then projectname:name    
        }
        /// <summary>
        ///  build mongodb permission name with projectName (as in config) and compact permission
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string BuildNameFromProject(string projectName, string p)
        {
            return projectName + ":" + p;
        }


        /// <summary>
        /// versions for a config Project object and a Permission object
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string BuildName(Project proj, Permission p)
        {
            return proj.Name + ":" + p.Name;
        }

        public override bool Equals(Object obj)
        {
            // Throws InvalidCastException for any other type and NullReferenceException for null,
            // instead of returning false.
            Permission otherP = (Permission)obj;
            return this.Name == otherP.Name;
        }

        public override int GetHashCode()
        {
            // Throws when Name is null.
            return Name.GetHashCode();
        }
    }
}
