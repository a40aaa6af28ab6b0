/*
 * Describes an enumeration request. It carries the kind of item to list (devices, tags or current
 * configuration), plus a name, a path and a timeout. It converts itself to and from an XML
 * element, and reading and writing use the same attribute names, so an exported command can be
 * rebuilt by the XML constructor.
 */
using System;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase 
{
    public class CBEnumCommand : Command 
    {
        /// <summary>
        /// The element's "Type" attribute already names the command class, so this enum's value
        /// travels under the separate "EnumType" attribute.
        /// </summary>
        public enum Type { Devices, Tags, CurrentConfig };

        protected Type enumType;
        protected String path;
        protected String name;
        protected Int32 timeout;

        public Type EnumType()
        {
            return enumType;
        }

        public String Name
        {
            get { return name; }
        }

        public String Path
        {
            get { return path; }
        }

        public Int32 Timeout
        {
            get { return timeout; }
        }

        public override String URL
        {
            get { return "/runtime/raclient/enum"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        public CBEnumCommand(Type type, String name, String path, Int32 timeout) 
        {
            enumType = type;
            this.name = name;
            this.path = path;
            this.timeout = timeout;
        }

        public CBEnumCommand(IXmlElement elem)
            :base(elem)
        {
            // Enum.Parse is case-sensitive and throws on any name other than Devices, Tags and
            // CurrentConfig. Int32.Parse below throws on a missing or non-numeric Timeout.
            enumType = (Type)Enum.Parse(typeof(Type), elem.GetAttribute("EnumType"));
            name = elem.GetAttribute("Name");
            path = elem. GetAttribute("Path");
            timeout = Int32.Parse(elem.GetAttribute("Timeout"));
        }

        public override IXmlElement Export(IXmlDocument doc) 
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CBEnumCommand");
            elem.SetAttribute("EnumType", enumType.ToString());
            elem.SetAttribute("Name", name);
            elem.SetAttribute("Path", path);
            elem.SetAttribute("Timeout", timeout.ToString());
            return elem;
        }

        /// <summary>
        /// Grants every user without consulting the provider or the configuration.
        /// </summary>
        public override Boolean CheckPermissions(String username, ISecurityProvider provider, 
                                                                  ConfigBase config) 
        {
            return true;
        }

    }
}
