/*
 * Computes a UINT32 checksum over a byte array given as a list of boxed bytes. The list is copied
 * into a byte[] and handed to Crc32.Compute, and the result is returned under "Out".
 */
using System.Collections.Generic;
using static SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class Crc32FunctoidType : IFunctoidType
    {
        public override string Name { get { return "CRC32"; } }
        public override string Description { get { return "Calculates a checksum for a byte array."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> parms = new List<FunctoidParm>();
                parms.Add(new FunctoidParm("In", new DataType(BaseType.UINT8, null, int.MaxValue)));
                return parms;
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT32) };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            // The input is a list of boxed bytes, in the same form that AES_ENCRYPT and RAND
            // produce.
            List<object> byteList = (List<object>)parms["In"];
            byte[] bytes = new byte[byteList.Count];
            int cnt = 0;
            // The foreach unboxes each element as a byte, so an element of any other boxed type
            // throws InvalidCastException. An empty list gives an empty array.
            foreach (byte b in byteList)
                bytes[cnt++] = b;
            
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            outParms["Out"] = Crc32.Compute(bytes);
            return outParms;
        }
    }
}
