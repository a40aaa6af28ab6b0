/*
 * Describes one edit to a network route, made up of the kind of edit and the route itself, and
 * round-trips both through XML. Users holding either the ADMIN or the ITADMIN permission pass its
 * permission check.
 */
using System;

using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class EditRouteCommand : Command
    {
        public enum EditTypeEnum { Add, Change, Delete }

        public EditTypeEnum EditType;
        public NetworkRoute Route;

        public EditRouteCommand(EditTypeEnum editType, NetworkRoute route)
        {
            EditType = editType;
            Route = route;
        }

        public EditRouteCommand(IXmlElement elem)
            : base(elem)
        {
            // Enum.Parse here is case-sensitive and must see "Add", "Change" or "Delete" as
            // written by Export's ToString; any other text throws ArgumentException.
            EditType = (EditTypeEnum)Enum.Parse(typeof(EditTypeEnum), elem.GetAttribute("EditType"));
            IXmlElement routeElem = (IXmlElement)elem.SelectSingleNode("Route");
            // The route is rebuilt from its own "Route" child element, which is the element
            // Route.Export appends.
            Route = new NetworkRoute(routeElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditRouteCommand");
            elem.SetAttribute("EditType", EditType.ToString());
            elem.AppendChild(Route.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // The ITADMIN check runs only when the ADMIN check fails.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name)
                || provider.CheckPermission(username, Security.Permission.ITADMIN.Name);
        }

    }
}
