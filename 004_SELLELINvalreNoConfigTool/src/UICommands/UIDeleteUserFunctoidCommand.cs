/*
 * Adds UI reactions to user functoid deletion. On success it raises a Deleted event on the config
 * when that config is a UIConfig, and closes panes for the functoid name. Undo overrides the
 * public Undo instead of UndoIt and raises the Deleted event type after a successful base undo.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using static SELLELIN.valreNo.EditModel.Util;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteUserFunctoidCommand : DeleteUserFunctoidCommand
    {
        public UIDeleteUserFunctoidCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // The cast is taken before the base call. A config that is not a UIConfig still gets
            // the base delete and the pane closing, just no event.
            UIConfig uiConfig = config as UIConfig;
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.WasSuccessful())
            {
                if (uiConfig != null)
                    uiConfig.FireUserFunctoidEvent(UserFunctoidEventType.Deleted, this.Name);
                AppContainer.layout.CloseUserFunctoidPanes(this.Name);
            }

            return retVal;
        }

        public override CommandResponse Undo(string username, Config config)
        {
            UIConfig uiConfig = config as UIConfig;
            CommandResponse retVal = base.Undo(username, config);
            if (uiConfig != null && retVal.WasSuccessful())
                uiConfig.FireUserFunctoidEvent(UserFunctoidEventType.Deleted, this.Name);

            return retVal;
        }
    }
}
