/*
 * Describes a network trigger on an application adapter: a port, a socket protocol that defaults
 * to TCP, a flag for whether a header is expected, and a multicast group string. The XML
 * constructor reads these attributes after the base Trigger has loaded its own. Export writes them
 * onto the element the base class creates, so the attribute names in both places must match.
 * CopySettings copies all four fields after the base copy. Only Binary, ASCII, XML and JSON schema
 * types are accepted.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class TCPTrigger : Trigger
    {
        protected int port;
        protected ProtocolType protocol = ProtocolType.Tcp;
        protected bool expectHeader = true;
        protected string mcastGroup = "";

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        public ProtocolType Protocol
        {
            get
            {
                return this.protocol;
            }
            set
            {
                this.protocol = value;
                // Of the four settings only Protocol raises a change notification; setting Port,
                // ExpectHeader or McastGroup notifies no listener.
                OnPropertyChanged("Protocol");
            }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public bool ExpectHeader
        {
            get { return expectHeader; }
            set { expectHeader = value; }
        }

        public string McastGroup
        {
            get { return mcastGroup; }
            set { mcastGroup = value; }
        }

        public override string GetTriggerType()
        {
            return "TCPTrigger";
        }

        /// <summary>
        /// constructor to create a new TCPTrigger
        /// </summary>
        /// <param name="parent"></param>
        public TCPTrigger(Adapter parent)
            : base(parent)
        {
        }

        /// <summary>
        /// constructor to build a TCPTrigger from an XML doc node
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="elem"></param>
        public TCPTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory)
            : base(parent, elem, factory)
        {
            // Port and Protocol are required: int.Parse and Enum.Parse throw when the attribute is
            // absent (read as an empty string) or malformed, and Enum.Parse here matches the
            // member name case-sensitively, e.g. Tcp or Udp.
            this.port = int.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
            this.protocol = (ProtocolType)Enum.Parse(typeof(ProtocolType), elem.GetAttribute("Protocol"));
            this.mcastGroup = elem.GetAttribute("McastGroup");
            // ExpectHeader is optional; without the attribute the field keeps its default of true.
            string tmp = elem.GetAttribute("ExpectHeader");
            if (!string.IsNullOrEmpty(tmp))
                this.expectHeader = bool.Parse(tmp);
        }

        /// <summary>
        /// Creates and returns an XML element corresponding to this trigger.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(string elemName, XmlDocument doc)
        {
            XmlElement elem = base.Export(elemName, doc);
            elem.SetAttribute("Type", "TCPTrigger");
            // Written with the invariant culture to match the invariant parse in the XML
            // constructor.
            elem.SetAttribute("Port", this.port.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            // The enum member name is written, which is the form Enum.Parse reads back.
            elem.SetAttribute("Protocol", this.protocol.ToString());
            // bool.ToString writes True or False, both accepted by bool.Parse on load.
            elem.SetAttribute("ExpectHeader", this.expectHeader.ToString());
            elem.SetAttribute("McastGroup", this.mcastGroup);
            return elem;
        }

        public override void CopySettings(Trigger t)
        {
            base.CopySettings(t);
            // t must be a TCPTrigger; for any other type the as cast gives null and the next line
            // throws a NullReferenceException.
            TCPTrigger trigger = t as TCPTrigger;
            port = trigger.port;
            protocol = trigger.protocol;
            expectHeader = trigger.expectHeader;
            mcastGroup = trigger.mcastGroup;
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
