/*
 * Replaces the config's web service settings as an undoable command. The constructor adds stop
 * entries for every trigger under WSAdapter adapters in all projects. DoIt saves the current
 * settings before applying the new ones, and UndoIt applies the saved ones through the same
 * UpdateState.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class EditWebServiceSettingsCommand : EditCommand
    {
        #region Members

        protected WebServiceSettings oldSettings;
        public WebServiceSettings NewSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Each trigger path appears as both source and target of its stop entry, since no trigger
        /// is renamed. Undo stops the same set.
        /// </summary>
        public EditWebServiceSettingsCommand(Config config, WebServiceSettings newSettings) : base(config.ConfigVersion)
        {
            foreach (Project project in config.Projects)
            {
                foreach (Adapter adapter in project.Adapters)
                {
                    if (adapter is WSAdapter)
                    {
                        foreach (Trigger trigger in adapter.Triggers)
                        {
                            StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, trigger.Path));
                            UndoStopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, trigger.Path));
                        }
                    }
                }
            }

            NewSettings = newSettings;
        }

        public EditWebServiceSettingsCommand(XmlElement elem) : base(elem)
        {
            XmlElement settingsElem = (XmlElement)elem.SelectSingleNode("WebService");
            // Only the new settings come from XML. The old settings are captured when DoIt runs.
            NewSettings = new WebServiceSettings(settingsElem);
        }

        #endregion

        #region Public functions

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditWebServiceSettingsCommand");

            elem.AppendChild(NewSettings.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        #endregion

        #region Protected functions

        /// <summary>
        /// oldSettings is taken from the live config here, so UndoIt restores whatever was in place
        /// when the command last ran.
        /// </summary>
        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            oldSettings = config.WebServiceSettings;
            return UpdateState(username, config, NewSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            return UpdateState(username, config, oldSettings);
        }

        #endregion

        #region Private functions

        private CommandResponse UpdateState(string username, Config config, WebServiceSettings updatedSettings)
        {
            config.WebServiceSettings = updatedSettings;

            // The audit line records only the port of the settings being applied, e.g. "admin
            // edited web service settings (port = 8080)".
            String auditMsg = username + " edited web service settings (port = " + updatedSettings.Port.ToString() + ")";
            SysAuditLog(auditMsg);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
