/*
 * Contract for an object that can be closed.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    public interface IManager
    {
        void Close();
    }
}
