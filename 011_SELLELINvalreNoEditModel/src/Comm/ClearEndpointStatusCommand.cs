/*
 * Names a list of endpoint paths. Export writes them as Path child elements with the path in a
 * Value attribute, and the XML constructor reads them back in order.
 */
using SELLELIN.valreNo.EditModel.Security;

using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ClearEndpointStatusCommand : Command
    {
        public IList<string> Paths = new List<string>();

        public ClearEndpointStatusCommand(IList<string> paths)
        {
            // The caller's list is kept as is, so later changes to it show up in Paths.
            this.Paths = paths;
        }

        public ClearEndpointStatusCommand(XmlElement elem) : base(elem)
        {
            foreach (XmlElement pathElem in elem.SelectNodes("Path"))
                Paths.Add(pathElem.GetAttribute("Value"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ClearEndpointStatusCommand");
            foreach (string path in Paths)
            {
                XmlElement pathElem = doc.CreateElement("Path");
                pathElem.SetAttribute("Value", path);
                elem.AppendChild(pathElem);
            }

            return elem;
        }

        /// <summary>
        /// The global RUN permission covers every path. Without it, each path needs its own RUN
        /// permission built by Permission.BuildName, and one missing path fails the whole check. An
        /// empty list passes because the loop never runs.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.RUN.Name))
                return true;

            foreach (string path in Paths)
            {
                if (!provider.CheckPermission(username, Permission.BuildName(path, Permission.RUN.Name)))
                    return false;
            }

            return true;
        }

        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }

		public override bool NotifyAllClients
		{
			get { return true; }
		}
    }
}
