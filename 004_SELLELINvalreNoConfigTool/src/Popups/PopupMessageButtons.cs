/*
 * Popup buttons as bit flags, each a distinct power of two, so several buttons combine with OR;
 * NONE is zero.
 */
using System;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
    [Flags]
    public enum PopupMessageButtons
    {
        NONE    = 0x0000,
        OK      = 0x0001,
        CANCEL  = 0x0002,
        YES     = 0x0004,
        NO      = 0x0008,
        RETRY   = 0x0010,
        IGNORE  = 0x0020,
        ABORT   = 0x0040,
        QUIT    = 0x0080,
        NEXT    = 0x0100,
        PREVIOUS= 0x0200,
        FINISH  = 0x0400
    }
}
