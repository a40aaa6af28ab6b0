/*
 * Composite edit command for the UI. DoIt and UndoIt only forward to CompositeEditCommand, so the
 * UI follow-up comes from the nested commands. When UICommandFactory builds this class from XML,
 * those nested commands come from a UICommandFactory as well.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UICompositeEditCommand : CompositeEditCommand
    {
        public UICompositeEditCommand(int configVersion) : base(configVersion) { }
        public UICompositeEditCommand(ICommandFactory commandFactory, XmlElement elem) : base(commandFactory, elem) { }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            return base.DoIt(username, config, redo);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            return base.UndoIt(username, config);
        }
    }
}
