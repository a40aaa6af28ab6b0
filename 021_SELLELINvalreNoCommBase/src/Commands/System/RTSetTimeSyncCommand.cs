/*
 * Subclass of SetTimeSyncCommand that adds no behaviour; both constructors hand their argument
 * straight to the base, so everything is inherited.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Commands.System
{
    public class RTSetTimeSyncCommand : SetTimeSyncCommand
    {
        public RTSetTimeSyncCommand(TimeSyncSettings settings)
            : base(settings)
        {
            // NOP by default.
        }

        public RTSetTimeSyncCommand(IXmlElement elem)
            : base(elem)
        {
            // NOP by default.
        }
    }
}
