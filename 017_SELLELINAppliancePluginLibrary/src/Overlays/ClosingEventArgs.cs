/*
 * Arguments for an overlay's Closing event: ForceClose is fixed at construction, while handlers
 * may set Cancel, which starts false.
 */
using System;
using MvvmPearls.ViewModels;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    public class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs(bool forceClose)
        {
            ForceClose = forceClose;
            Cancel = false;
        }

        public bool ForceClose { get; private set; }
        public bool Cancel { get; set; }
    }
}
