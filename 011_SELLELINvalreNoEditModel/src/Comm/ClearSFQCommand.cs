/*
 * Represents a request to empty store-and-forward queues, either all of them or the one for a
 * single endpoint path, and carries it as XML. Export writes ClearAll and EndpointPath with Type
 * ClearSFQCommand, and the element constructor reads them back. Permission depends on the scope:
 * the global RUN right allows either form, and a per-endpoint RUN right allows only the
 * single-endpoint form. Running it locally answers Failure.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ClearSFQCommand : Command
    {
        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public bool ClearAllSFQs;
        public string EndpointPath;

        public ClearSFQCommand()
        {
            // This is the only constructor that sets clear-all; EndpointPath stays null here.
            ClearAllSFQs = true;
        }

        public ClearSFQCommand(string endpointPath)
        {
            // ClearAllSFQs keeps its default of false, so the command targets only this path.
            EndpointPath = endpointPath;
        }

        public ClearSFQCommand(XmlElement elem) : base(elem)
        {
            string str = elem.GetAttribute("ClearAll");
            // An absent or empty ClearAll leaves the flag false instead of throwing, unlike
            // ClearEventCommand.
            if (!string.IsNullOrEmpty(str))
                ClearAllSFQs = bool.Parse(str);

            // GetAttribute returns an empty string when the attribute is absent, so after a round
            // trip the path is "" rather than null.
            EndpointPath = elem.GetAttribute("EndpointPath");            
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ClearSFQCommand");
            elem.SetAttribute("ClearAll", ClearAllSFQs.ToString());
            elem.SetAttribute("EndpointPath", EndpointPath);
            return elem;
        }

        public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Security.Permission.RUN.Name))
                return true;

            // Clear-all has no per-endpoint form, so without the global right it is refused.
            if (ClearAllSFQs)
                return false;
          
            // Falls back to the RUN right scoped to this endpoint's path, as built by
            // Permission.BuildName.
            return provider.CheckPermission(username, Security.Permission.BuildName(EndpointPath, Security.Permission.RUN.Name));
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Ideally, this should never be called because this type of command always runs on the Monitor/Master version (in its command queue).
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
