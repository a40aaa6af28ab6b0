/*
 * Handles a support bundle run on an ApplianceImage by requesting a reboot whose duration is
 * estimated from the bundle file. It always returns Success.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsExecuteSupportBundleCommand : ExecuteSupportBundleCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsExecuteSupportBundleCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            TimeSpan time = CommandBundle.GetEstimatedTime(Filename);
            // A positive estimate from CommandBundle.GetEstimatedTime becomes the execute time. An
            // estimate of zero or less falls back to DefaultExecuteTime. In both cases
            // ReconnectTime is used as the reconnect time.
            if (time > TimeSpan.Zero)
            {
                Context.RequestReboot("Updating appliance...", time, ExecuteSupportBundleCommand.ReconnectTime);
            }
            else
            {
                Context.RequestReboot("Updating appliance...", ExecuteSupportBundleCommand.DefaultExecuteTime, ExecuteSupportBundleCommand.ReconnectTime);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
