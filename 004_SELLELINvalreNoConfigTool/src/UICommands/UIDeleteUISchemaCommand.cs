/*
 * Wraps UI-schema deletion. After a successful base delete it closes panes for the deletedSchema
 * held by the base and notifies UI-schema listeners. Undo notifies whatever status the base undo
 * returns.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteUISchemaCommand : DeleteUISchemaCommand
    {
        /// <summary>
        /// The parameters come in the order schema then group, the reverse of the create command's
        /// group then schema; both are passed straight to the base.
        /// </summary>
        public UIDeleteUISchemaCommand(Config config, string projectName, UISchema schema, SchemaGroup group)
            : base(config, projectName, schema, group)
        {
        }

        public UIDeleteUISchemaCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // With a null deletedSchema the notification still runs, but no panes close.
                if (this.deletedSchema != null)
                {
                    AppContainer.layout.CloseRelevantPanes(deletedSchema);
                }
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
