/*
 * Carries one integer Id in a command that can be built in code or read back from an XML element,
 * and writes that Id out again on export. Every user passes its permission check.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class AbortCommand : Command
    {
        public int Id;

        public AbortCommand(int id)
        {
            this.Id = id;
        }

        public AbortCommand(XmlElement elem) : base(elem)
        {
            // The invariant culture keeps the number format the same on both ends. A missing Id
            // attribute reads as an empty string, so int.Parse throws.
            this.Id = int.Parse(elem.GetAttribute("Id"), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AbortCommand");
            elem.SetAttribute("Id", Id.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }
    }
}
