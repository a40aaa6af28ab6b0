/*
 * Carries the answer to a module enumeration: a list of module descriptions plus a rack size. It
 * is built either in code or from an XML element, and written back to XML in the same shape the
 * XML constructor reads.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class CBEnumResponse : CommandResponse
    {
        public int RackSize;
        public IList<CBModuleInfo> modules = new List<CBModuleInfo>();

        /// <summary>
        /// Only the list is set here, so RackSize stays 0 unless it is assigned afterwards.
        /// </summary>
        public CBEnumResponse(int cmdId, IList<CBModuleInfo> modules) : base(cmdId, CommandStatus.Success)
        {
            this.modules = modules;
        }

        public CBEnumResponse(IXmlElement elem) : base(elem)
        {
            IEnumerable<IXmlNode> moduleNodes = elem.SelectNodes("Module");

            foreach (IXmlNode moduleNode in moduleNodes)
            {
                modules.Add(new CBModuleInfo((IXmlElement)moduleNode));
            }

            // Int32.Parse throws if the RackSize attribute is missing or not a number, so such a
            // response fails to load.
            RackSize = Int32.Parse(elem.GetAttribute("RackSize"));
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CBEnumResponse");

            foreach (CBModuleInfo module in modules)
            {
                elem.AppendChild(module.Export(doc));
            }

            elem.SetAttribute("RackSize", RackSize.ToString());

            return elem;
        }
    }
}
