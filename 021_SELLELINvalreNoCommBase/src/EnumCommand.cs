/*
 * Command requesting an enumeration of devices, tags or the current configuration under a path,
 * with a range string passed along. It round-trips these three values through XML and allows every
 * user to run it.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class EnumCommand:Command
    {
        /// <summary>
        /// Inside this class, Type refers to this enum, not System.Type, which is why the code
        /// spells out EnumCommand.Type.
        /// </summary>
        public enum Type
        {
            Devices,
            Tags,
            CurrentConfig,
        }

        protected EnumCommand.Type enumType;
        protected string path;
        protected string xmlRange;

        public EnumCommand.Type EnumType { get { return enumType; } }
        public string Path { get { return path; } }
        public string XmlRange { get { return xmlRange; } }

        public EnumCommand(EnumCommand.Type enumType, string path, string xmlRange)
        {
            this.enumType = enumType;
            this.path = path;
            this.xmlRange = xmlRange;
        }

        public EnumCommand(IXmlElement elem):base(elem)
        {
            // The kind is stored by name, so a name not in Type makes Enum.Parse throw.
            enumType = (EnumCommand.Type)Enum.Parse(typeof(EnumCommand.Type), elem.GetAttribute("EnumType"));
            path = elem.GetAttribute("Path");
            xmlRange = elem.GetAttribute("XmlRange");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EnumCommand");
            elem.SetAttribute("EnumType", enumType.ToString());
            elem.SetAttribute("Path", path);
            elem.SetAttribute("XmlRange", xmlRange);

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}
