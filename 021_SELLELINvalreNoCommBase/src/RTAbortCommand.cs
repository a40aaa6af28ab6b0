/*
 * Both constructors forward unchanged and Export is not overridden, so it still serializes as
 * "AbortCommand".
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class RTAbortCommand : AbortCommand 
    {
        public RTAbortCommand(int id) : base(id)
        {
        }

        public RTAbortCommand(IXmlElement elem)
            : base(elem)
        {
        }
    }
}
