/*
 * Reverses the eight bytes of a 64-bit value, as the functoid named SWAP_INT64. Execute reads "In"
 * and returns the reversed value under "Out".
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class SwapInt64FunctoidType : IFunctoidType
    {
        public override string Name { get { return "SWAP_INT64"; } }
        public override string Description { get { return "Reverses the bytes in an INT64."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT64)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.INT64)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed long, or unboxing throws InvalidCastException.
            long inValue = (long)parms["In"];

            // GetBytes uses the machine's byte order, but reversing the bytes and reading them
            // back with the same converter reverses them on either order, so 0x0102030405060708
            // becomes 0x0807060504030201.
            byte[] bytes = BitConverter.GetBytes(inValue);
            Array.Reverse(bytes);

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", BitConverter.ToInt64(bytes, 0) }
            };

            return retVal;
        }
    }
}
