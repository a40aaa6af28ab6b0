using System;
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Navigation;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
    /// <summary>
    /// Indicates a user-visible object that may be activated for some purpose
    /// </summary>
    public interface IComponent : IDisplayItem
    {

        /// <summary>
        /// Visual presented for the component.
        /// </summary>
        FrameworkElement View { get; }

        /// <summary>
        /// Object or "disposable" information that needs to be cleaned up when the window is closed
        /// </summary>
        IDisposable Disposable { get; }

        /// <summary>
        /// Whether the component tracks unsaved changes through Dirty.
        /// </summary>
        bool SupportsDirty { get; }

        /// <summary>
        /// This is the list of items to be considered when deciding if to dirty or not, the tree of the items kept track by the parent of this thing
        /// </summary>
        IDirty Dirty { get; }

    }

}
