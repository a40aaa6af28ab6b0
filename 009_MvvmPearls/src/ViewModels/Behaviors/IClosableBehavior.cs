/*
 * Closable contract made of a flag, a Close method and a RequestClose event.
 */
using System;

namespace MvvmPearls.ViewModels.Behaviors
{
    public interface IClosableBehavior
    {
        event EventHandler RequestClose;
        bool IsClosable { get; set; }
        void Close();
    }
}
