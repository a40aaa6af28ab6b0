/*
 * Decodes a slice of a byte array as ASCII text, as the functoid named ARRAY_TO_STR2. Execute
 * reads "Arr", "Offset" and "Length", clamps the length to the bytes that remain, copies that
 * slice into a byte array and returns the decoded string under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrToStr2FunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_TO_STR2"; } }
        public override string Description { get { return "Converts part of an array of BYTEs to a STRING."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Arr", type));
                inputs.Add(new FunctoidParm("Offset", DataType.INT32));
                inputs.Add(new FunctoidParm("Length", DataType.INT32));

                return inputs;
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.STRING)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            List<object> inArr = (List<object>)parms["Arr"];
            int offset = (int)parms["Offset"];
            int length = (int)parms["Length"];

            // Length is clamped to the elements left after the offset: with 10 elements, offset 6
            // and length 8, only 4 bytes are read. If the offset exceeds the count, the clamped
            // length is negative and allocating the byte array throws OverflowException.
            length = Math.Min(length, inArr.Count - offset);

            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // Elements must be boxed bytes; a negative offset fails here in the list indexer.
                bytes[i] = (byte)inArr[offset + i];
            }

            // ASCII decoding maps each byte above 0x7F to '?', so the string has one character per
            // byte read.
            string outStr = System.Text.Encoding.ASCII.GetString(bytes);

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outStr }
            };

            return retVal;
        }
    }
}
