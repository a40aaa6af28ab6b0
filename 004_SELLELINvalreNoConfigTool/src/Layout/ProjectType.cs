/*
 * Project types as bit flags; NONE is zero, so members combine with bitwise OR.
 */
using System;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
    [Flags]
    public enum ProjectType
    {
        NONE        = 0x0000,
        EMPTY       = 0x0001,
        BF_OFFLINE  = 0x0002,
        BF_ONLINE   = 0x0004,
        YF_OFFLINE  = 0x0008,
        YF_ONLINE   = 0x0010
    }
}
