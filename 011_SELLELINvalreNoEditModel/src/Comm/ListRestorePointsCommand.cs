using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Lists the available restore points.
    /// </summary>
    public class ListRestorePointsCommand : Command
    {
        /// <summary>
        /// Create a list restore points command.
        /// </summary>
        public ListRestorePointsCommand()
        {
        }

        /// <summary>
        /// Create a ListRestorePointsCommand from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListRestorePointsCommand(XmlElement elem) : base(elem)
        {
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // SetAttribute replaces any Type the base export wrote.
            elem.SetAttribute("Type", "ListRestorePointsCommand");
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Only users with ADMIN permission may list restore points.
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
