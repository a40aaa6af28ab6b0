/*
 * Holds the editable settings of an input-and-output adapter with three required text settings: an
 * initial context factory, a protocol and a bus. It loads them from XML, exports them and copies
 * them between instances. Every constructor runs CommonInit. The XML constructor rejects the
 * element if any of the three attributes is missing or empty, and the error messages call them
 * Provider Endpoint, Transport Chain and Service Bus. Export and CopySettings handle the base
 * settings first and then these three fields, using the attribute names the XML constructor reads.
 */
using System;
using System.Xml;
using EditProject = SELLELIN.valreNo.EditModel.Project;


namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class JmsXMSAdapter : Adapter
    {
        #region members
        private string initialContextFactory; public string InitialContextFactory { get { return initialContextFactory; } set { initialContextFactory = value; } }
        private string appsvrTypeVer; public string AppSvrTypeVer { get { return appsvrTypeVer; } set { appsvrTypeVer = value; } }
        private String protocol; public string Protocol { get { return protocol; } set { protocol = value; } }
        private string bus;  public string Bus { get { return bus; } set { bus = value; } }
        #endregion

        #region construction/destruction
        public JmsXMSAdapter(EditProject project)
            : base(project)
        {
            // Shared by every constructor so that each instance gets the same input and output
            // flags.
            CommonInit();
        }

        public JmsXMSAdapter(EditProject project, string name)
            : base(project, name)
        {
            CommonInit();
        }

        public JmsXMSAdapter(EditProject project, IConfigObjectFactory factory, XmlElement elem)
            :base(project, factory, elem)
        {
            CommonInit();
            // An absent attribute is read as an empty string, so the Length test rejects absent
            // and empty values alike. The error text names this setting Provider Endpoint, not the
            // attribute name.
            this.initialContextFactory = elem.GetAttribute("InitialContextFactory");

            if (initialContextFactory.Length == 0)
            {
                throw new System.Exception("Provider Endpoint is required");
            }

            // The error text for this attribute says Transport Chain. The checks run in order, and
            // only the first failing attribute is reported.
            this.protocol = elem.GetAttribute("Protocol");
            if (protocol.Length == 0)
            {
                throw new System.Exception("Transport Chain is required");
            }
            // The bus is required as well, which makes three mandatory attributes before the load
            // succeeds.
            this.bus = elem.GetAttribute("Bus");
            if (bus.Length == 0)
            {
                throw new System.Exception("Service Bus is required");
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Sets the base flags so the adapter both receives and sends.
        /// </summary>
        private void CommonInit()
        {
            base.InputAdapter = true;
            base.OutputAdapter = true;
        }

        /// <summary>
        /// Export writes this string as the Type attribute.
        /// </summary>
        override public string Type() { return "JmsXMSAdapter"; }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);
            // SetAttribute replaces any Type attribute left by the base export.
            n.SetAttribute("Type", Type());
            n.SetAttribute("InitialContextFactory", initialContextFactory);
            n.SetAttribute("Protocol", protocol);
            n.SetAttribute("Bus", bus);
            return n;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            // Throws InvalidCastException if the argument is not this adapter class.
            JmsXMSAdapter adp = (JmsXMSAdapter)adapter;
            this.initialContextFactory = adp.initialContextFactory;
            this.protocol = adp.protocol;
            this.bus = adp.bus;
        }
        #endregion
    }
}
