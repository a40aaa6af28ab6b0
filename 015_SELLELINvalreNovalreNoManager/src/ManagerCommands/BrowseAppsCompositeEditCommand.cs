/*
 * Runs a batch of edit commands against an in-memory ApplianceImage. Execute first marks each
 * Project entry of the stop list as Disabled in Context.StatusData. It then gives the same Context
 * to each child that implements IBrowseAppsCommand and executes that child. It returns Success
 * only if Context was set and no such child returned Failure.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    public class BrowseAppsCompositeEditCommand : CompositeEditCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsCompositeEditCommand(ICommandFactory commandFactory, XmlElement elem)
            : base(commandFactory, elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Context != null)
            {
                bool good = true;
                // The stops are applied before the children run, so the children already see those
                // projects as disabled.
                executeStops(StopList);
                foreach (EditCommand c in commands)
                {
                    IBrowseAppsCommand baCmd = c as IBrowseAppsCommand;
                    // Children that do not implement IBrowseAppsCommand are skipped entirely and
                    // have no effect on the result.
                    if (baCmd != null)
                    {
                        baCmd.Context = Context;
                        // Later children still run after a failure. config is passed as null
                        // because the IBrowseAppsCommand variants here act on Context.
                        if (c.Execute(username, null).Status == CommandResponse.CommandStatus.Failure)
                        {
                            good = false;
                        }
                    }
                }
                if (good)
                {
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
                }
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }

        private void executeStops(EditModel.EvriRoUtils.Set<StopEntry> stopList)
        {
            // need to filter out any non-Project stops, because the Cmd will do that
            // and only affect Projects from the ApplianceImage
            List<string> projs = new List<string>();
            foreach (StopEntry se in stopList)
            {
                if (se.Type == StopEntryType.Project)
                {
                    projs.Add(se.Name);
                }
            }
            foreach (string proj in projs)
            {
                ProjectStatus status;
                // A stop entry with no matching status entry is ignored.
                if (Context.StatusData.TryGetValue(proj, out status))
                {
                    status.State = ProjectState.Disabled;
                }
            }
        }
    }
}
