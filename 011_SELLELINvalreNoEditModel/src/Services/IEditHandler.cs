using System;
using System.Windows.Threading;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.Services
{
    /// <summary>
    /// Hands edit commands from the editors to the appliance and applies them to the model once
    /// accepted (implemented by EditCommandHandler).
    /// </summary>
    public interface IEditHandler
    {
        void ExecuteCommand(Command cmd, EditCommandCallback callback, Dispatcher dispatcher, Object contextObj = null);
        void ExecuteCommandWithResolveReferences(EditCommands.EditCommand cmd, EditCommandCallback callback, Dispatcher dispatcher, Object contextObj = null);
        void ExecuteCommandImmediate(Command cmd);
    }
}
