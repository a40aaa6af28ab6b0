/*
 * Carries one Success flag, fixed at construction, for a debug-complete event.
 */
using System;



namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    public class DebugCompleteEventArgs : EventArgs
    {
        public bool Success { get; private set; }

        public DebugCompleteEventArgs(bool success)
        {
            Success = success;
        }
    }
}
