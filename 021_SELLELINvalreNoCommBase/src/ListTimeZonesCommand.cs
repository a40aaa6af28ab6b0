/*
 * A stateless command that fetches the appliance's time zone list from a fixed URL. It carries no
 * data beyond the base command, and CheckPermissions returns true for any user.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class ListTimeZonesCommand : Command
    {
        public override string URL
        {
            get
            {
                return "/runtime/appliance/timezones";
            }
        }
        public ListTimeZonesCommand() {}

        public ListTimeZonesCommand(IXmlElement elem) : base(elem) {}

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListTimeZonesCommand");
            return elem;
        }
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}
