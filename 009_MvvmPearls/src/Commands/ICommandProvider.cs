/*
 * Hands out an ICommand looked up by a name string; how names resolve is left to implementers.
 */
using System.Windows.Input;

namespace MvvmPearls.Commands
{
    public interface ICommandProvider
    {
        ICommand GetCommand(string name);
    }
}
