/*
 * Holds the editable settings of an input-and-output adapter: an initial context factory, a
 * protocol and an integer timeout named ORBTO. Every constructor runs CommonInit. The XML
 * constructor requires the first two attributes and treats ORBTO as optional, defaulting it to
 * 120. Export and CopySettings add these fields after the base class has handled its own settings.
 * Export writes ORBTO with invariant formatting so the XML constructor can parse it back.
 */
using System;
using System.Xml;
using System.Globalization;
using EditProject = SELLELIN.valreNo.EditModel.Project;


namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class JmsAdapter : Adapter
    {
        #region members
        private string initialContextFactory; public string InitialContextFactory { get { return initialContextFactory; } set { initialContextFactory = value; } }
        private string appsvrTypeVer; public string AppSvrTypeVer { get { return appsvrTypeVer; } set { appsvrTypeVer = value; } }
        private string protocol; public string Protocol { get { return protocol; } set { protocol = value; } }
        /// <summary>
        /// Only the XML constructor sets a default here. An adapter built with either of the other
        /// constructors keeps 0 until OrbTO is assigned, and Export then writes "0", which loads
        /// back as 0 rather than 120.
        /// </summary>
        private int orbTO; public int OrbTO { get { return orbTO; } set { orbTO = value; } }
        #endregion

        #region construction/destruction
        public JmsAdapter(EditProject project)
            : base(project)
        {
            CommonInit();
        }

        public JmsAdapter(EditProject project, string name)
            : base(project, name)
        {
            CommonInit();
        }

        public JmsAdapter(EditProject project, IConfigObjectFactory factory, XmlElement elem)
            :base(project, factory, elem)
        {
            CommonInit();
            // An absent attribute reads as an empty string, so the Length tests reject missing and
            // empty values alike. The checks run in order, and the first failure stops the load.
            this.initialContextFactory = elem.GetAttribute("InitialContextFactory");

            if (initialContextFactory.Length == 0)
            {
                throw new System.Exception("InitialContextFactory is required");
            }

            this.protocol = elem.GetAttribute("Protocol");
            if (protocol.Length == 0)
            {
                throw new System.Exception("Protocol is required");
            }
            // An absent or empty ORBTO gives 120. A value such as "300" gives 300, while
            // non-numeric text such as "abc" makes int.Parse throw FormatException.
            String orbto = elem.GetAttribute("ORBTO");
            if (!String.IsNullOrEmpty(orbto))
            {
                this.orbTO = int.Parse(orbto, CultureInfo.InvariantCulture);
            }
            else
            {
                this.orbTO = 120;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Shared by all constructors so that every instance is flagged as both an input and an
        /// output adapter.
        /// </summary>
        private void CommonInit()
        {
            base.InputAdapter = true;
            base.OutputAdapter = true;
        }

        /// <summary>
        /// Written as the Type attribute by Export.
        /// </summary>
        override public string Type() { return "JmsAdapter"; }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement n = base.Export(doc);
            // SetAttribute replaces any Type value the base export wrote.
            n.SetAttribute("Type", Type());
            n.SetAttribute("InitialContextFactory", initialContextFactory);
            n.SetAttribute("Protocol", protocol);
            // Invariant formatting matches the invariant parse in the XML constructor.
            n.SetAttribute("ORBTO", orbTO.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return n;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            // Throws InvalidCastException if the argument is a different adapter class.
            JmsAdapter adp = (JmsAdapter)adapter;
            this.initialContextFactory = adp.initialContextFactory;
            this.protocol = adp.protocol;
            this.orbTO = adp.orbTO;
        }
        #endregion
    }
}
