/*
 * Produces a byte array of the requested length filled by the platform's cryptographic random
 * generator. The bytes are boxed into a List<object>, the same form the other byte-array functoids
 * expect, and returned under "Out".
 */
using System.Collections.Generic;
using static SELLELIN.valreNo.EditModel.Config;
using System.Security.Cryptography;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class RandFunctoidType : IFunctoidType
    {
        public override string Name { get { return "RAND"; } }
        public override string Description { get { return "Generates an array of random BYTE values."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> { new FunctoidParm("Length", DataType.INT32) };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                List<FunctoidParm> parms = new List<FunctoidParm>();
                DataType array = new DataType(BaseType.UINT8, null, 1);
                parms.Add(new FunctoidParm("Out", array));
                return parms;
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            // Zero gives an empty list. A negative length makes the array allocation below throw
            // OverflowException.
            int len = (int)parms["Length"];
            byte[] results = new byte[len];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();

            // Fills every element of results with random bytes.
            rng.GetBytes(results);

            // Boxing each byte lets the result feed inputs that use FunctoidUtil.ParmToByteArray,
            // such as the AES Data or IV inputs.
            List<object> o = new List<object>();
            foreach (byte p in results)
                o.Add(p);
            
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            outParms["Out"] = o;
            return outParms;
        }
    }
}
