/*
 * Defines the FTP endpoint and the FTP trigger. Each adds a directory and a prefix to its base
 * class, and the trigger also holds poll and reconnect delays. Both write their extra values as
 * XML attributes along with a Type name, read them back in their XML constructors, and copy them
 * in CopySettings. Both report AdapterType.Application and accept only Binary, ASCII, XML and JSON
 * schema types.
 */
using System.Windows;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class FtpEndpoint : Endpoint
    {
        private string dir;
        private string prefix;

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        public string Dir
        {
            get { return dir; }
            set { dir = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public FtpEndpoint(Adapter adapter)
            : base(adapter)
        {
        }

        public FtpEndpoint(string name, Adapter adapter) :
            base(adapter, name)
        {
        }

        public FtpEndpoint(Adapter adapter, XmlElement elem) :
            base(adapter, elem)
        {
            dir = elem.GetAttribute("Dir");
            prefix = elem.GetAttribute("Prefix");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "FtpEndpoint");
            elem.SetAttribute("Dir", dir);
            elem.SetAttribute("Prefix", prefix);
            return elem;
        }

        /// <summary>
        /// Unlike the base Clone, this starts from a fresh endpoint on the same adapter, whose
        /// SFQSettings from Init is then replaced by CopySettings. Fields that CopySettings does
        /// not copy, such as the resolved tags, start empty.
        /// </summary>
        public override object Clone()
        {
            FtpEndpoint newEP = new FtpEndpoint(this.Adapter);
            newEP.CopySettings(this);
            return newEP;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // The cast throws InvalidCastException when the source is not an FtpEndpoint.
            FtpEndpoint ferp = (FtpEndpoint)endpoint;
            dir = ferp.dir;
            prefix = ferp.prefix;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.Binary:
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;
                default:
                    return false;
            }
        }
    }

    public class FtpTrigger : Trigger
    {
        private string dir;
        private string prefix;

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }
        public override string GetTriggerType()
        {
            return "FtpTrigger";
        }

        public string Dir
        {
            get { return dir; }
            set { dir = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public int PollDelay
        {
            get { return pollDelay; }
            set { pollDelay = value; }
        }
        public int ReconnectDelay
        {
            get { return reconnectDelay; }
            set { reconnectDelay = value; }
        }

        /// <summary>
        /// Both default to 15000 and are changed only by the XML constructor, the properties or
        /// CopySettings.
        /// </summary>
        protected int pollDelay = 15000;
        protected int reconnectDelay = 15000;

        public FtpTrigger(Adapter parent)
            : base(parent)
        {

        }

        public FtpTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory) :
            base(parent, elem, factory)
        {
            dir = elem.GetAttribute("Dir");
            // Both delay attributes must be present and numeric: a missing attribute reads as an
            // empty string, which int.Parse rejects with a FormatException. Dir and Prefix, by
            // contrast, simply become empty.
            pollDelay = int.Parse(elem.GetAttribute("PollDelay"), System.Globalization.NumberFormatInfo.InvariantInfo);
            reconnectDelay = int.Parse(elem.GetAttribute("ReconnectDelay"), System.Globalization.NumberFormatInfo.InvariantInfo);
            prefix = elem.GetAttribute("Prefix");
        }

        /// <summary>
        /// Overrides the two-argument Export, so the caller chooses the element name. The delays
        /// are written in invariant format to match the parsing in the constructor.
        /// </summary>
        public override XmlElement Export(string elemName, XmlDocument doc)
        {
            XmlElement elem = base.Export(elemName, doc);
            elem.SetAttribute("Type", "FtpTrigger");
            elem.SetAttribute("Dir", dir);
            elem.SetAttribute("PollDelay", pollDelay.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            elem.SetAttribute("ReconnectDelay", reconnectDelay.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            elem.SetAttribute("Prefix", prefix);
            return elem;
        }

        public override void CopySettings(Trigger t)
        {
            base.CopySettings(t);
            FtpTrigger ferp = t as FtpTrigger;
            dir = ferp.dir;
            pollDelay = ferp.pollDelay;
            reconnectDelay = ferp.reconnectDelay;
            prefix = ferp.prefix;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.Binary:
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;
                default:
                    return false;
            }
        }
    }
}
