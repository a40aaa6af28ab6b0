/*
 * Replaces the configuration's REST web service settings as an undoable command. The constructor
 * queues stop entries, identical for do and undo, for every trigger on a REST adapter in any
 * project. DoIt records the settings current at that moment before applying the new ones, and
 * UndoIt restores that record through the same UpdateState.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands {
    public class EditRESTWebServiceSettingsCommand : EditCommand {
        /// <summary>
        /// Filled only when DoIt runs, from the live config. It is neither written to XML nor read
        /// back.
        /// </summary>
        protected RESTWebServiceSettings oldSettings;
        public RESTWebServiceSettings NewSettings;

        public EditRESTWebServiceSettingsCommand(Config config, RESTWebServiceSettings newSettings)
            : base(config.ConfigVersion) {
            this.NewSettings = newSettings;

            // we will have to stop all triggers since this forces us to rebuild the REST manager
            foreach (EditModel.Project proj in config.Projects) {
                foreach (Adapter adapter in proj.Adapters) {
                    if (adapter is RESTWSAdapter) {
                        foreach (Trigger trigger in adapter.Triggers) {
                            // Each trigger's path does not change, so the same path serves as both
                            // source and target.
                            this.StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, trigger.Path));
                            this.UndoStopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, trigger.Path));
                        }
                    }
                }
            }
        }

        public EditRESTWebServiceSettingsCommand(XmlElement elem)
            : base(elem) {
            // Only the new settings are restored from XML, matching Export, which writes only
            // them.
            XmlElement restWSElem = (XmlElement)elem.SelectSingleNode("RESTWebService");
            this.NewSettings = new RESTWebServiceSettings(restWSElem);
        }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement parent = base.Export(doc);

            parent.SetAttribute("Type", "EditRESTWebServiceSettingsCommand");
            parent.AppendChild(this.NewSettings.Export(doc));

            return parent;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo) {
            this.oldSettings = config.RESTWebServiceSettings;

            return UpdateState(username, config, this.NewSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config) {
            return UpdateState(username, config, this.oldSettings);
        }

        /// <summary>
        /// Assigns the whole settings object and always returns Success. The audit line records
        /// only the port of the settings applied.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, RESTWebServiceSettings updatedSettings) {
            config.RESTWebServiceSettings = updatedSettings;

            // add to SysAuditLog
            string logStr = username + " edited REST web service settings (port = " + updatedSettings.Port + ")";
            SysAuditLog(logStr);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
