/*
 * Converts a list of boxed bytes into a byte[] for the byte-array functoids; an element that is
 * not a boxed byte throws InvalidCastException.
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class FunctoidUtil
    {
        public static byte[] ParmToByteArray(List<object> bytes)
        {
            byte[] qbyteBytes = new byte[bytes.Count];
            for (int cnt = 0; cnt < qbyteBytes.Length; cnt++)
                qbyteBytes[cnt] = (byte)bytes[cnt];
            return qbyteBytes;
        }
    }
}
