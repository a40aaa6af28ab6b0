/*
 * Marks an endpoint, found by its path in the config, as stopped in its startup state.
 * CheckPermissions accepts either the global RUN permission or a RUN permission scoped to this
 * endpoint path. Execute resolves the path and sets the state. The three overridden flags all
 * report true.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Command to stop an endpoint
    /// </summary>
    public class StopEndpointCommand : Command
    {
        private string endpointPath;

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public override bool SaveStartStates
        {
            get { return true; }
        }

        public override bool ExportLogConfig
        {
            get { return true; }
        }

        public string EndpointPath
        {
            get { return endpointPath; }
        }


        public StopEndpointCommand(string endpointPath)
        {
            this.endpointPath = endpointPath;
        }

        public StopEndpointCommand(XmlElement elem) : base(elem)
        {
            endpointPath = elem.GetAttribute("EndpointPath");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);
            child.SetAttribute("Type", "StopEndpointCommand");
            child.SetAttribute("EndpointPath", endpointPath);

            return child;
        }


        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, SELLELIN.valreNo.EditModel.Security.Permission.RUN.Name)) return true;

            // Reached only when the global check fails; BuildName combines the endpoint path with
            // the RUN name, so a user can hold RUN for just this endpoint.
            string bpPerm = SELLELIN.valreNo.EditModel.Security.Permission.BuildName(endpointPath,
                SELLELIN.valreNo.EditModel.Security.Permission.RUN.Name);
            return provider.CheckPermission(username, bpPerm);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            Endpoint ep = config.ResolveEndpoint(endpointPath);
            if (ep == null)
            {
                SystemLog.Warn("# StopEndpointCommand failed - " + endpointPath + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // This only sets StartupState on the resolved object; an unknown path has already
            // returned ObjectNotFound above with nothing changed.
            ep.StartupState = EndpointState.Stopped;

            SysAuditLog(username + " stopped endpoint " + endpointPath);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
