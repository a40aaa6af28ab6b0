/*
 * Wraps the base UI-schema creation command so the application container is told about UI-schema
 * changes after the model is edited. DoIt notifies only when the base call reports Success, while
 * UndoIt notifies whatever status the base undo returns.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UICreateUISchemaCommand : CreateUISchemaCommand
    {
        public UICreateUISchemaCommand(Config config, string projectName, SchemaGroup group, UISchema schema)
            : base(config, projectName, group, schema)
        {
        }

        /// <summary>
        /// Builds the command from an XmlElement, handing the factory and element unchanged to the
        /// base constructor.
        /// </summary>
        public UICreateUISchemaCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.NotifyUISchemaChanges();
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            AppContainer.NotifyUISchemaChanges();
            return retVal;
        }
    }
}
