/*
 * Represents a request to reset the statistics of one trigger, named by its path, and carries it
 * as XML through the TriggerPath attribute with Type ClearTriggerStatsCommand. A user may send it
 * with either the global RUN right or the RUN right scoped to that trigger's path. Running it
 * locally answers Failure.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ClearTriggerStatsCommand : Command
    {
        public string TriggerPath;

        public ClearTriggerStatsCommand(string triggerPath)
        {
            TriggerPath = triggerPath;
        }

        public ClearTriggerStatsCommand(XmlElement elem) : base(elem)
        {
            // An absent attribute gives an empty path, not null.
            TriggerPath = elem.GetAttribute("TriggerPath");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ClearTriggerStatsCommand");
            elem.SetAttribute("TriggerPath", TriggerPath);
            return elem;
        }

        public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Security.Permission.RUN.Name))
                return true;

            // The global check runs first, so the scoped permission is looked up only for users
            // without global RUN.
            return provider.CheckPermission(username, Security.Permission.BuildName(TriggerPath, Security.Permission.RUN.Name));
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Ideally, this should never be called because this type of command always runs on the Monitor/Master version (in its command queue).
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
