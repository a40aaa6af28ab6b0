/*
 * Describes a command aimed at the appliance's network diagnostics abort endpoint for run Id. It
 * round-trips through XML as a "Type" discriminator plus an Id attribute, and grants permission to
 * every user without consulting the security provider.
 */
using System;
using System.Globalization;
using SELLELIN.Tools;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    public class AbortCommand : Command
    {
        public int Id;

        public override string URL { get { return "/runtime/appliance/networkdiagnosticsabort"; } }

        public override int HTTPMethod { get { return 2; } }

        public AbortCommand(int id)
        {
            Id = id;
        }

        public AbortCommand(IXmlElement elem)
            : base(elem)
        {
            // Int32.Parse with the invariant culture throws on a missing or non-numeric Id
            // attribute rather than defaulting.
            Id = Int32.Parse(elem.GetAttribute("Id"), CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AbortCommand");

            elem.SetAttribute("Id", Id.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }

    }
}
