/*
 * Defines an adapter type that is both input and output, adds no settings of its own, and only
 * tags its exported XML with its type name.
 */
using System;
using System.Messaging;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MsMqAdapter : Adapter
    {
        public MsMqAdapter(Project project)
            : base(project)
        {
            this.CommonInit();
        }

        public MsMqAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            this.CommonInit();
        }

        private void CommonInit()
        {
            this.InputAdapter = true;
            this.OutputAdapter = true;
        }

        public override string Type()
        {
            return "MsMqAdapter";
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement e = base.Export(doc);
            e.SetAttribute("Type", this.Type());

            return e;
        }

        /// <summary>
        /// The cast throws InvalidCastException when given a different adapter type. Nothing beyond
        /// the base settings is copied.
        /// </summary>
        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            MsMqAdapter msMqAdapter = (MsMqAdapter)adapter;
        }
    }
}
