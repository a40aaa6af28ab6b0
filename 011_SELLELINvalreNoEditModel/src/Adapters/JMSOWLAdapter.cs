/*
 * Holds the editable settings of an input-and-output adapter whose own settings are an initial
 * context factory and a protocol. It loads them from XML, exports them, and copies them between
 * instances. Every constructor calls CommonInit. The XML constructor rejects the element when
 * either attribute is missing or empty. Export and CopySettings run the base version first and
 * then add these two fields, using the same attribute names the XML constructor reads, so exported
 * adapters load back.
 */
using System;
using System.Xml;
using EditProject = SELLELIN.valreNo.EditModel.Project;


namespace SELLELIN.valreNo.EditModel.Adapters
{

    public class JmsOWLAdapter : Adapter
    {
        #region members
        private string initialContextFactory; public string InitialContextFactory { get { return initialContextFactory; } set { initialContextFactory = value; } }
        private string appsvrTypeVer; public string AppSvrTypeVer { get { return appsvrTypeVer; } set { appsvrTypeVer = value; } }
        private String protocol; public string Protocol { get { return protocol; } set { protocol = value; } }
        #endregion

        #region construction/destruction
        public JmsOWLAdapter(EditProject project)
            : base(project)
        {
            // CommonInit is shared so that all construction paths set the same input and output
            // flags.
            CommonInit();
        }

        public JmsOWLAdapter(EditProject project, string name)
            : base(project, name)
        {
            CommonInit();
        }

        public JmsOWLAdapter(EditProject project, IConfigObjectFactory factory, XmlElement elem)
            :base(project, factory, elem)
        {
            CommonInit();
            // GetAttribute returns an empty string for an absent attribute, so this test rejects
            // absent and empty values alike. The thrown Exception ends the load.
            this.initialContextFactory = elem.GetAttribute("InitialContextFactory");

            if (initialContextFactory.Length == 0)
            {
                throw new System.Exception("InitialContextFactory is required");
            }

            // Checked after InitialContextFactory, so when both are missing only the first is
            // reported.
            this.protocol = elem.GetAttribute("Protocol");
            if (protocol.Length == 0)
            {
                throw new System.Exception("Protocol is required");
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Sets the base flags that mark the adapter as both receiving and sending.
        /// </summary>
        private void CommonInit()
        {
            base.InputAdapter = true;
            base.OutputAdapter = true;
        }

        /// <summary>
        /// Export writes this value as the Type attribute.
        /// </summary>
        override public string Type() { return "JmsOWLAdapter"; }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);
            // SetAttribute overwrites any Type attribute left by the base export.
            n.SetAttribute("Type", Type());
            n.SetAttribute("InitialContextFactory", initialContextFactory);
            n.SetAttribute("Protocol", protocol);
            return n;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            // The cast fails with InvalidCastException if the argument is a different adapter
            // class.
            JmsOWLAdapter adp = (JmsOWLAdapter)adapter;
            this.initialContextFactory = adp.initialContextFactory;
            this.protocol = adp.protocol;
        }
        #endregion

    }
}
