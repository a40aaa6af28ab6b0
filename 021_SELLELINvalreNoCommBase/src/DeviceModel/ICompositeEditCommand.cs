/*
 * Lets EditCommands be added to a composite command one at a time.
 */
namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    public interface ICompositeEditCommand
    {
        void AddCommand(EditCommand cmd);
    }
}
