/*
 * Holds the editable settings of an input-and-output adapter whose extra settings are an initial
 * context factory and a protocol, and moves them to and from XML. Every constructor runs
 * CommonInit first. The XML constructor then reads the two attributes and rejects the element if
 * either is missing. Export and CopySettings each let the base class handle the shared settings
 * first and then add this class's two fields. Export writes the same attribute names the XML
 * constructor reads, so an exported element loads back.
 */
using System;
using System.Xml;
using EditProject = SELLELIN.valreNo.EditModel.Project;


namespace SELLELIN.valreNo.EditModel.Adapters
{

    public class JmsAMQAdapter : Adapter
    {
        #region members
        private string initialContextFactory; public string InitialContextFactory { get { return initialContextFactory; } set { initialContextFactory = value; } }
        private string appsvrTypeVer; public string AppSvrTypeVer { get { return appsvrTypeVer; } set { appsvrTypeVer = value; } }
        private String protocol; public string Protocol { get { return protocol; } set { protocol = value; } }
        #endregion

        #region construction/destruction
        public JmsAMQAdapter(EditProject project)
            : base(project)
        {
            // All three constructors share CommonInit, so an adapter built in code and one loaded
            // from XML get the same input and output flags.
            CommonInit();
        }

        public JmsAMQAdapter(EditProject project, string name)
            : base(project, name)
        {
            CommonInit();
        }

        public JmsAMQAdapter(EditProject project, IConfigObjectFactory factory, XmlElement elem)
            :base(project, factory, elem)
        {
            CommonInit();
            // GetAttribute returns an empty string when the attribute is absent, so this Length
            // test rejects both a missing and an empty value. The plain Exception aborts the whole
            // load.
            this.initialContextFactory = elem.GetAttribute("InitialContextFactory");

            if (initialContextFactory.Length == 0)
            {
                throw new System.Exception("InitialContextFactory is required");
            }

            // This is checked only after InitialContextFactory passes, so an element lacking both
            // attributes reports only the first one.
            this.protocol = elem.GetAttribute("Protocol");
            if (protocol.Length == 0)
            {
                throw new System.Exception("Protocol is required");
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Marks the adapter as able to both receive and send. The flags live on the base class, so
        /// the constructors call this after the base constructor has run.
        /// </summary>
        private void CommonInit()
        {
            base.InputAdapter = true;
            base.OutputAdapter = true;
        }

        /// <summary>
        /// This string is written as the Type attribute by Export, so it must match whatever name
        /// the loader uses to choose this class.
        /// </summary>
        override public string Type() { return "JmsAMQAdapter"; }

        public override XmlElement Export(XmlDocument doc)
        {
            // SetAttribute replaces any Type value the base export may have written, so this
            // class's name is the one that ends up in the XML.
            XmlElement n = base.Export(doc);
            n.SetAttribute("Type", Type());
            n.SetAttribute("InitialContextFactory", initialContextFactory);
            n.SetAttribute("Protocol", protocol);
            return n;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the argument is any other adapter class. Both
        /// strings are copied by reference, which is harmless because strings are immutable.
        /// </summary>
        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            JmsAMQAdapter adp = (JmsAMQAdapter)adapter;
            this.initialContextFactory = adp.initialContextFactory;
            this.protocol = adp.protocol;
        }
        #endregion
   }
}
