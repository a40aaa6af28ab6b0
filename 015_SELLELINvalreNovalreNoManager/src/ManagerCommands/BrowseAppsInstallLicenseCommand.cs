/*
 * Maps a license install onto an ApplianceImage. When AllowRestart is true, Execute calls
 * Context.RequestReboot with the base command's ExecuteTime and ReconnectTime; when it is false,
 * nothing happens. Success is returned in both cases, and Context must be assigned whenever a
 * reboot is requested.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsInstallLicenseCommand : InstallLicenseCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsInstallLicenseCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (AllowRestart)
            {
                Context.RequestReboot("Installing license...", InstallLicenseCommand.ExecuteTime, InstallLicenseCommand.ReconnectTime);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
