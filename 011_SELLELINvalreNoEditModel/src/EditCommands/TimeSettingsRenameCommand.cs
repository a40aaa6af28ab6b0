/*
 * Keeps time sync settings pointing at a device after its path changes, as an undoable command
 * sent with the device rename. DoIt rewrites each source and destination whose DevPath is OldPath
 * to NewPath. UndoIt runs the same pass with the two paths swapped. Export and the XML constructor
 * carry both paths as attributes.
 */
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class TimeSettingsRenameCommand : EditCommand
    {
        public readonly string OldPath;
        public readonly string NewPath;

        public TimeSettingsRenameCommand(int configVersion, string oldPath, string newPath)
            : base(configVersion)
        {
            this.OldPath = oldPath;
            this.NewPath = newPath;
        }

        public TimeSettingsRenameCommand(XmlElement elem)
            : base(elem)
        {
            this.OldPath = elem.GetAttribute("OldPath");
            this.NewPath = elem.GetAttribute("NewPath");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "TimeSettingsRenameCommand");
            elem.SetAttribute("OldPath", this.OldPath);
            elem.SetAttribute("NewPath", this.NewPath);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Sent with the device rename (EditDevInstCommand) that it follows.
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            return UpdateState(username, config, OldPath, NewPath);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            return UpdateState(username, config, NewPath, OldPath);
        }

        /// <summary>
        /// Matches DevPath by exact string equality and scans sources and destinations separately.
        /// With OldPath X and NewPath Y, do turns each X entry into Y, and undo turns each Y entry
        /// back into X.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, string prevPath, string updatedPath)
        {
            foreach (SyncSource src in config.TimeSyncSettings.Sources)
            {
                if (src.DevPath == prevPath)
                {
                    src.DevPath = updatedPath;
                }
            }
            foreach (SyncDest dest in config.TimeSyncSettings.Dests)
            {
                if (dest.DevPath == prevPath)
                {
                    dest.DevPath = updatedPath;
                }
            }


            // The audit entry and Success come whether or not any entry matched, so renaming a
            // device that has no time settings still succeeds.
            SysAuditLog(username + " updated time settings to use device " + updatedPath);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

    }
}
