/*
 * Adds UI follow-up to UI schema edits: after a successful rename, panes tied to the old schema
 * are closed and listeners notified; undo always notifies.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditUISchemaCommand : EditUISchemaCommand
    {
        public UIEditUISchemaCommand(Config config, string projectName, SchemaGroup group, UISchema oldSettings, UISchema newSettings)
            : base(config, projectName, group, oldSettings, newSettings)
        {

        }

        public UIEditUISchemaCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {    }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt (username, config, redo);
            // Only a successful rename closes panes; the project is looked up by ParentPath, and
            // the old schema is given that Project before CloseRelevantPanes uses it. If no
            // project matches, panes stay open but the notification still runs.
            if (response.Status == CommandResponse.CommandStatus.Success && OldSettings.Name != NewSettings.Name)
            {
                Project project;
                if (config.Projects.TryGetValue (ParentPath, out project))
                {
                    OldSettings.Project = project;
                    AppContainer.layout.CloseRelevantPanes(OldSettings);
                }
                AppContainer.NotifyUISchemaChanges();
            }
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt (username, config);
            // Undo notifies listeners regardless of status and closes no panes.
            AppContainer.NotifyUISchemaChanges();
            return response;
        }
    }
}
