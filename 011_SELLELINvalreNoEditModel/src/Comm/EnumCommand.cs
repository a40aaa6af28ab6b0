/*
 * Describes a request to enumerate devices, tags or the current configuration under a path,
 * limited by a range string. It serialises these three values as the EnumType, Path and XmlRange
 * attributes. Every user passes the permission check, and Execute here answers Failure without
 * reading any of the fields.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class EnumCommand : Command
    {
        public enum Type
        {
            Devices,
            Tags,
            CurrentConfig
        }
        protected Type enumType;

        public Type EnumType
        {
            get
            {
                return enumType;
            }
        }

        protected string path;

        public string Path
        {
            get
            {
                return path;
            }
        }

        protected string xmlRange;

        public string XmlRange
        {
            get
            {
                return xmlRange;
            }
        }

        public EnumCommand(Type enumType, string path, string xmlRange)
        {
            this.enumType = enumType;
            this.path = path;
            this.xmlRange = xmlRange;
        }

        public EnumCommand(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse throws when EnumType is absent or is not Devices, Tags or CurrentConfig.
            // Path and XmlRange come back as empty strings, not null, when their attributes are
            // absent.
            this.enumType = (Type)Enum.Parse(typeof(Type), elem.GetAttribute("EnumType"));
            this.path = elem.GetAttribute("Path");
            this.xmlRange = elem.GetAttribute("XmlRange");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "EnumCommand");
            cmd.SetAttribute("EnumType", this.enumType.ToString());
            cmd.SetAttribute("Path", this.path);
            cmd.SetAttribute("XmlRange", this.xmlRange);
            return cmd;
        }

        public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
        {
            return true;
        }

        /// <summary>
        /// Execute this command and return a response.
        /// </summary>
        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
