using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class AutomationAdapter : Adapter
    {
        public const string PLCAdapterName = "Automation";

        public override string Type()
        {
            return "PLCAdapter";
        }

        /// <summary>
        /// This constructor sets the fixed name.
        /// </summary>
        public AutomationAdapter(Project project)
            : base(project)
        {
            this.Name = PLCAdapterName;
            CommonInit();
        }

        public AutomationAdapter(Project project, String name)
            : base(project, name)
        {
            CommonInit();
        }

        public AutomationAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            CommonInit();
        }

        private void CommonInit()
        {
            InputAdapter = true;
            OutputAdapter = true;
        }

        /// <summary> 
        /// Export this adapter and child objects to xml.
        /// </summary> 
        /// <param name="doc">Description: The xml document to serialze into.</param> 
        /// <returns>Description: This adapter as xml fragment.</returns> 
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // The type name is written into the XML, so that a loaded adapter can be recognised
            // through IsAutomationAdapter.
            elem.SetAttribute("Type", this.Type());
            return elem;
        }
        
    }
}
