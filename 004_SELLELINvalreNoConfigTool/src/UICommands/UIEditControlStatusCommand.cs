/*
 * Refreshes the supervisory controller edit pane after control status settings change. On a
 * successful edit or undo it fetches that pane from the layout. If the pane's content is an
 * EditDialog whose EditableContent is a SupervisoryControllerEditContent, it calls
 * InitializeContent on it. DoIt and UndoIt repeat the same lookup chain.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditControlStatusCommand : EditControlStatusCommand
    {
        /// <summary>
        /// Passes the config and the new ControlStatus straight to the base.
        /// </summary>
        public UIEditControlStatusCommand(Config config, ControlStatus newSettings)
            : base(config, newSettings)
        {
        }

        public UIEditControlStatusCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // Any step in this chain can come back null or of another type, and each such case
                // ends the refresh without error. That covers no pane being open, a pane whose
                // Content is not an EditDialog, and a dialog holding other content.
                ViewPane pane = AppContainer.layout.GetSupervisoryControllerEditPane();
                if (pane != null)
                {
                    EditDialog dialog = pane.Content as EditDialog;
                    if (dialog != null)
                    {
                        SupervisoryControllerEditContent content = dialog.EditableContent as SupervisoryControllerEditContent;
                        if (content != null)
                        {
                            content.InitializeContent();
                        }
                    }
                }
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            // A failed undo leaves the pane as it is.
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                ViewPane pane = AppContainer.layout.GetSupervisoryControllerEditPane();
                if (pane != null)
                {
                    EditDialog dialog = pane.Content as EditDialog;
                    if (dialog != null)
                    {
                        SupervisoryControllerEditContent content = dialog.EditableContent as SupervisoryControllerEditContent;
                        if (content != null)
                        {
                            content.InitializeContent();
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
