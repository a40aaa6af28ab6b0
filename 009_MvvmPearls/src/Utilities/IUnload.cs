/*
 * One parameterless Unload method; what it does is left to implementers.
 */
using System.Windows;
using System.Windows.Controls;

namespace MvvmPearls.Utilities
{
    public interface IUnload
    {
        void Unload();
    }
}
