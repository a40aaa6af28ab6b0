/*
 * Gives a permission token a display label and defines five built-in tokens, which commands check
 * by Name. It round-trips through a "Permission" XML element. Equality and hashing use only Name,
 * so two permissions with the same token but different display names are equal.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.Security
{
    /// <summary>
    /// A permission is a string token, typically associated with a command that the 
    /// user must be given permission to execute, e.g. the token "EditDevTree" when
    /// a DeleteDevInstCommand is to be executed.
    /// </summary>
    public class Permission : IXMLExportable
    {
        public static readonly Permission ADMIN = new Permission("AppAdmin", "Appliance Administration");
        public static readonly Permission ITADMIN = new Permission("ITAdmin", "Edit IT/Network Settings");
        public static readonly Permission RUN = new Permission("Run", "Start/Stop Objects");
        public static readonly Permission EDIT = new Permission("Edit", "Edit");
        public static readonly Permission EDIT_DEVTREE = new Permission("EditDevTree", "Edit Automation Configuration");

        public string Name;
        public string DisplayName;

        public Permission(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public Permission(IXmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            DisplayName = elem.GetAttribute("DisplayName");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("Permission");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("DisplayName", DisplayName);
            return elem;
        }

        public override bool Equals(object obj)
        {
            // The direct cast throws InvalidCastException for a non-Permission argument, and
            // perm.Name then throws NullReferenceException when obj is null.
            Permission perm = (Permission)obj;
            return Name == perm.Name;
        }

        public override int GetHashCode()
        {
            // Hashes Name alone to stay consistent with Equals; a null Name throws here.
            return Name.GetHashCode();
        }
    }
}
