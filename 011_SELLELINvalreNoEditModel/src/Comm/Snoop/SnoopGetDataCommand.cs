/*
 * Carries a Port and a FirstEntry integer as XML attributes for a snoop data request, and allows
 * it only to users holding the ADMIN permission.
 */
using System;  
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;


namespace SELLELIN.valreNo.EditModel.Comm.Snoop
{
    public class SnoopGetDataCommand : Command
    {
        public int Port;
        public int FirstEntry;

        public SnoopGetDataCommand(int port, int firstEntry)
        {
            this.Port = port;
            this.FirstEntry = firstEntry;
        }

        public SnoopGetDataCommand(XmlElement elem) : base(elem)
        {
            // Both attributes must be present and be integer text, or Int32.Parse throws. Parsing
            // here uses the current culture, like the plain ToString calls in Export.
            this.Port = Int32.Parse(elem.GetAttribute("Port"));
            this.FirstEntry = Int32.Parse(elem.GetAttribute("FirstEntry"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SnoopGetDataCommand");
            elem.SetAttribute("Port", this.Port.ToString());
            elem.SetAttribute("FirstEntry", this.FirstEntry.ToString());
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
