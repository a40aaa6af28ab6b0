/*
 * Swaps the two bytes of a 16-bit value, as the functoid named SWAP_INT16. Execute reads "In" and
 * returns the swapped value under "Out".
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class SwapInt16FunctoidType : IFunctoidType
    {
        public override string Name { get { return "SWAP_INT16"; } }
        public override string Description { get { return "Reverses the bytes in an INT16."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT16)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.INT16)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed short, or unboxing throws InvalidCastException.
            Int16 inValue = (Int16)parms["In"];

            // GetBytes uses the machine's byte order, but reversing the bytes and reading them
            // back with the same converter swaps them on either order, so 0x1234 becomes 0x3412.
            byte[] bytes = BitConverter.GetBytes(inValue);
            Array.Reverse(bytes);

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", BitConverter.ToInt16(bytes, 0) }
            };

            return retVal;
        }
    }
}
