/*
 * Takes one byte from a byte array at a given offset and returns it as a signed 8-bit value, as
 * the functoid named ARRAY_TO_INT8. Execute reads "Array" and "Offset" and returns the sbyte under
 * "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrToInt8FunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_TO_INT8"; } }
        public override string Description { get { return "Pulls a BYTE out of an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Array", type));
                inputs.Add(new FunctoidParm("Offset", DataType.INT32));

                return inputs;
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.INT8)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            List<object> inArr = (List<object>)parms["Array"];
            // Offset must be a boxed int; a value boxed as another numeric type throws
            // InvalidCastException.
            int offset = (int)parms["Offset"];

            // Convert
            sbyte value = (sbyte)(byte) inArr[offset + 0];

            // The element was unboxed as byte first and then reinterpreted as sbyte, because a
            // boxed byte cannot be unboxed directly to sbyte. As a result, 0xFF becomes -1 and
            // 0x7F stays 127. An offset outside the list throws ArgumentOutOfRangeException.
            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", value }
            };

            return retVal;
        }
    }
}
