/*
 * Names reconnection states as bit flags, where the value 8 marks a reconnect in progress and the
 * lower bits give its phase.
 */
using System;

namespace SELLELIN.valreNo.InterfaceControls.Services
{
    [Flags]
    public enum ReconnectionState
    {
        NotInProgress             = 0,

        Ready = 1,
        Completed = 2,

        InProgress                =   8,
        Waiting                   =   9,
        Connecting                =  10, // Bit Mask: 1 bit on for reconnect in progress
        /// <summary>
        /// 11 is 8 | 1 | 2, so it carries the bits of both Waiting and Connecting.
        /// </summary>
        WaitingToConnect          =  11,

        Aborting                  = 12
    }
}
