/*
 * Raises user-functoid events on a UIConfig after successful commands. Created picks the Created
 * event over Edited on do, and Deleted over Edited on undo. Undo overrides the public Undo rather
 * than UndoIt.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditUserFunctoidCommand : EditUserFunctoidCommand
    {
        public UIEditUserFunctoidCommand(IConfigObjectFactory objFactory, XmlElement elem)
            : base(objFactory, elem)
        {

        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // The cast is done up front; any config that isn't a UIConfig gets no events.
            UIConfig uiConfig = config as UIConfig;
            CommandResponse response = base.DoIt(username, config, redo);
            if (uiConfig != null && response.WasSuccessful())
            {
                if (Created)
                    uiConfig.FireUserFunctoidEvent(UserFunctoidEventType.Created, UserFunctoid.Name);
                else
                    uiConfig.FireUserFunctoidEvent(UserFunctoidEventType.Edited, UserFunctoid.Name);
            }

            return response;
        }

        public override CommandResponse Undo(string username, Config config)
        {
            UIConfig uiConfig = config as UIConfig;
            // Undoing a creation means the functoid no longer exists, hence Deleted rather than
            // Edited.
            CommandResponse response = base.Undo(username, config);
            if (uiConfig != null && response.WasSuccessful())
            {
                if (Created)
                    uiConfig.FireUserFunctoidEvent(UserFunctoidEventType.Deleted, UserFunctoid.Name);
                else
                    uiConfig.FireUserFunctoidEvent(UserFunctoidEventType.Edited, UserFunctoid.Name);
            }
            return response;
        }
    }
}
