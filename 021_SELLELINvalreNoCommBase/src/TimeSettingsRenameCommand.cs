/*
 * Updates the time sync settings when a device is renamed, as an edit command that can be undone
 * and round-tripped through XML. Both paths come either from the constructor arguments or from an
 * element's attributes, and Export writes them back. DoIt moves entries from OldPath to NewPath,
 * and UndoIt makes the same pass with the two paths swapped.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Commands;

namespace SELLELIN.valreNo.CommBase
{
    // This command is used to rename an item in the config at the time settings sheet
    public class TimeSettingsRenameCommand : EditCommand
	{
        public string OldPath; // for undo
        public string NewPath;    // for redo
		
		public TimeSettingsRenameCommand(int configVersion, string oldPath, 
            string newPath) : base(configVersion)  
		{
            this.OldPath = oldPath;
            this.NewPath = newPath;
		}

        public TimeSettingsRenameCommand(IXmlElement elem)
            : base(elem)
		{
            this.OldPath = elem.GetAttribute("OldPath");
            this.NewPath = elem.GetAttribute("NewPath");
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
            // The Type value is the class name, written next to the base attributes.
            elem.SetAttribute("Type", "TimeSettingsRenameCommand");
            elem.SetAttribute("OldPath", this.OldPath);
            elem.SetAttribute("NewPath", this.NewPath);

			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Sent with the device rename (EditDevInstCommand) that it follows.
            return provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // The redo flag is ignored, so a first run and a redo do the same thing.
            return UpdateState(username, cfg, OldPath, NewPath);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            return UpdateState(username, cfg, NewPath, OldPath);
        }

        private CommandResponse UpdateState(string username, ConfigBase cfg,
            string prevPath, string updatedPath)
        {
            // Matching is exact string equality, so renaming "A" to "B" changes a DevPath of "A"
            // but leaves "A/x" alone; sources and destinations get the same pass.
            foreach (SyncSource source in cfg.TimeSyncSettings.Sources)
            {
                if (source.DevPath == prevPath)
                {
                    source.DevPath = updatedPath;
                }
            }
            foreach (SyncDest source in cfg.TimeSyncSettings.Dests)
            {
                if (source.DevPath == prevPath)
                {
                    source.DevPath = updatedPath;
                }
            }
            
            
            // The audit entry is written and Success is returned even when no entry matched.
            AuditLog(username + " updated time settings to use device " + updatedPath);
            
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
