/*
 * Reverses the four bytes of a 32-bit value, as the functoid named SWAP_INT32. Execute reads "In"
 * and returns the reversed value under "Out".
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class SwapInt32FunctoidType : IFunctoidType
    {
        public override string Name { get { return "SWAP_INT32"; } }
        public override string Description { get { return "Reverses the bytes in an INT32."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT32)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.INT32)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed int, or unboxing throws InvalidCastException.
            int inValue = (int)parms["In"];

            // GetBytes uses the machine's byte order, but reversing the bytes and reading them
            // back with the same converter reverses them on either order, so 0x11223344 becomes
            // 0x44332211.
            byte[] bytes = BitConverter.GetBytes(inValue);
            Array.Reverse(bytes);

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", BitConverter.ToInt32(bytes, 0) }
            };

            return retVal;
        }
    }
}
