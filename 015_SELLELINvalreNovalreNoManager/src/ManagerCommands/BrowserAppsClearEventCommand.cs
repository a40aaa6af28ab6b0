/*
 * Clears the ApplianceImage NeedsAttention flag, but only when ClearAllEvents is true; when it is
 * false, the flag is left as it is. A null Context is skipped, and Success is returned in every
 * case.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    [Serializable]
    public class BrowserAppsClearEventCommand : ClearEventCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowserAppsClearEventCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Context != null && ClearAllEvents)
            {
                Context.NeedsAttention = false;
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
