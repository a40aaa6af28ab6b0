/*
 * Defines an adapter type that acts as both input and output and gives new instances port 21, the
 * standard FTP control port. Export tags the element with Type "FtpAdapter". CopySettings adds
 * nothing to the base behavior.
 */
using System.Windows;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using System;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class FtpAdapter : AuthAdapter
    {
        public override string Type()
        {
            return "FtpAdapter";
        }

        public FtpAdapter(Project project)
    : base(project)
        {
            Port = 21;
            CommonInit();
        }

        /// <summary>
        /// Port is not set here, so it keeps whatever the base constructor gives it from the
        /// element.
        /// </summary>
        public FtpAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            CommonInit();
        }

        private void CommonInit()
        {
            InputAdapter = true;
            OutputAdapter = true;
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            return elem;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
        }
    }
}
