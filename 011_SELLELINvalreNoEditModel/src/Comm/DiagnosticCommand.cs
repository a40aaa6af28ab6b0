/*
 * Wraps a DiagnosticCommandInfo object. The CreateInfo factory builds it from a CmdInfo child
 * element, and it exports itself as a child of this command's element. Any user passes the
 * permission check.
 */
using System;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class DiagnosticCommand : Command
    {
        /// <summary>
        /// Qualified twice because, inside this namespace, the bare name DiagnosticCommandInfo
        /// resolves to the namespace of that name before the using directive is looked at.
        /// </summary>
        public DiagnosticCommandInfo.DiagnosticCommandInfo CmdInfo = null;

        public DiagnosticCommand(DiagnosticCommandInfo.DiagnosticCommandInfo info)
        {
            this.CmdInfo = info;
        }

        public DiagnosticCommand(XmlElement elem) : base(elem)
        {
            XmlElement infoElem = (XmlElement)elem.SelectSingleNode("CmdInfo");
            this.CmdInfo = DiagnosticCommandInfo.DiagnosticCommandInfo.CreateInfo(infoElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DiagnosticCommand");
            elem.AppendChild(this.CmdInfo.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            return true;
        }
    }
}
