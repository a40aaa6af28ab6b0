/*
 * Closes any panes showing a map once the base map deletion succeeds, using the deletedMap object
 * held by the base class. Undo only delegates to the base and adds no UI step, so panes closed on
 * delete are not reopened.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteMapCommand : DeleteMapCommand
    {
        public UIDeleteMapCommand(int configVersion, string projectName, string mapName)
            : base(configVersion, projectName, mapName)
        {
        }

        public UIDeleteMapCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // If the base left deletedMap null, the successful delete completes with no pane
                // changes.
                if (this.deletedMap != null)
                {
                    AppContainer.layout.CloseRelevantPanes(deletedMap);
                }
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            return retVal;
        }
    }
}
