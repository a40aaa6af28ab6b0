/*
 * Turns an XML command element into a command object by its Type attribute. The listed types get
 * IBrowseAppsCommand subclasses, and every other type is passed to the base CommandFactory. None
 * of the commands built here are given a Context. Whoever executes them must assign their
 * ApplianceImage first, as BrowseAppsCompositeEditCommand does for its children.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    public class BrowseAppsCommandFactory : CommandFactory
    {
        public BrowseAppsCommandFactory(IConfigObjectFactory configObjectFactory)
            : base(configObjectFactory)
        { }

        public override Command CreateCommand(XmlElement elem)
        {
            // The switch compares the exact, case-sensitive string, so a missing attribute or a
            // different spelling matches no case and falls to the default branch.
            switch (elem.GetAttribute("Type"))
            {
                case "ConfigureNetworkSettings":
                    return new BrowseAppsConfigureNetworkSettingsCommand(elem);
                case "BFNeedsAttentionEvent":
                    return new BrowserAppsBFNeedsAttentionEvent(elem);
                case "ClearEventCommand":
                    return new BrowserAppsClearEventCommand(elem);
                case "SetModeCommand":
                    return new BrowseAppsSetModeCommand(elem);
                case "SetProjectModeCommand":
                    return new BrowseAppsSetProjectModeCommand(elem);
                case "CompositeEditCommand":
                    // The composite receives this factory as its ICommandFactory, so any children
                    // it creates through it are mapped by this same switch.
                    return new BrowseAppsCompositeEditCommand(this, elem);
                case "CreateProjectCommand":
                    // The project create and edit commands also receive the shared
                    // ConfigObjectFactory, which they pass on to their base constructors.
                    return new BrowseAppsCreateProjectCommand(ConfigObjectFactory, elem);
                case "EditProjectCommand":
                    return new BrowseAppsEditProjectCommand(ConfigObjectFactory, elem);
                case "DeleteProjectCommand":
                    return new BrowseAppsDeleteProjectCommand(elem);
                case "ShutdownCommand":
                    return new BrowseAppsShutdownCommand(elem);
                case "InstallLicenseCommand":
                    return new BrowseAppsInstallLicenseCommand(elem);
                case "SetPowerModeCommand":
                    return new BrowseAppsSetPowerModeCommand(elem);
                case "ChangeApplianceNameCommand":
                    return new BrowseAppsChangeApplianceNameCommand(elem);
                case "EditTimeSettingsCommand":
                    return new BrowseAppsEditTimeSettingsCommand(elem);
                case "ExecuteSupportBundleCommand":
                    return new BrowseAppsExecuteSupportBundleCommand(elem);
                case "RestoreBackupCommand":
                    return new BrowseAppsRestoreBackupCommand(elem);
                case "RestoreSystemCommand":
                    return new BrowseAppsRestoreSystemCommand(elem);
                default:
                    return base.CreateCommand(elem);
            }
        }
    }
}
