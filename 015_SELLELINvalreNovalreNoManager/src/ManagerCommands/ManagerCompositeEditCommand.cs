/*
 * Composite edit command that the manager factory creates for CompositeEditCommand elements. Its
 * DoIt and UndoIt only forward to the base, so its behaviour is exactly the base class's, driven
 * by the command factory it was given.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.InterfaceControls;
using System.Windows;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    public class ManagerCompositeEditCommand : CompositeEditCommand
    {
        public ManagerCompositeEditCommand(ICommandFactory commandFactory, XmlElement elem) : base(commandFactory, elem)
        {
        }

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
