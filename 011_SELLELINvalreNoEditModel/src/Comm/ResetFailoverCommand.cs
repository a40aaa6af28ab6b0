/*
 * Targets one endpoint, by path, for a failover reset, and sets NotifyAllClients to true. A caller
 * passes CheckPermissions with either the global RUN permission or a RUN permission scoped to that
 * endpoint. Execute here only answers Failure.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ResetFailoverCommand : Command
    {
        public string EndpointPath;

        public override bool NotifyAllClients 
        { 
            get 
            {
                return true;
            }
        }

        public ResetFailoverCommand(string endpointPath)
        {
            EndpointPath = endpointPath;
        }

        public ResetFailoverCommand(XmlElement elem) : base(elem)
        {
            // The XML attribute is named Endpoint, not EndpointPath, and Export writes the same
            // name.
            EndpointPath = elem.GetAttribute("Endpoint");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ResetFailoverCommand");
            elem.SetAttribute("Endpoint", EndpointPath);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // The global RUN permission is checked first; only if it is missing is the
            // endpoint-scoped name built with BuildName and checked.
            if (provider.CheckPermission(username, Permission.RUN.Name))
            {
                return true;
            }
            else
            {
                return provider.CheckPermission(username, Permission.BuildName(EndpointPath, Permission.RUN.Name));
            }
        }

        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }   
    }
}
