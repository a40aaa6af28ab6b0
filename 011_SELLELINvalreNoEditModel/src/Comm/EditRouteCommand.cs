/*
 * Carries an add, change or delete of one network route as a command that round-trips through XML.
 * One constructor builds it directly. The other rebuilds it from an element written by Export,
 * which stores the edit kind as an EditType attribute and the route as a child element. Only users
 * holding ADMIN or ITADMIN permission pass the check.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class EditRouteCommand : Command
    {
        public enum EditTypeEnum
        {
            Add,
            Change,
            Delete
        }
        public EditTypeEnum EditType;
        public NetworkRoute Route;

        public EditRouteCommand(EditTypeEnum editType, NetworkRoute route)
        {
            this.EditType = editType;
            this.Route = route;
        }

        public EditRouteCommand(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse throws when EditType is missing or is not exactly Add, Change or Delete,
            // the names Export writes.
            this.EditType = (EditTypeEnum)Enum.Parse(typeof(EditTypeEnum), elem.GetAttribute("EditType"));
            this.Route = new NetworkRoute((XmlElement)elem.SelectSingleNode("Route"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "EditRouteCommand");
            cmd.SetAttribute("EditType", EditType.ToString());
            cmd.AppendChild(Route.Export(doc));
            return cmd;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return (provider.CheckPermission(username, Permission.ADMIN.Name) || provider.CheckPermission(username, Permission.ITADMIN.Name));
        }
    }
}
