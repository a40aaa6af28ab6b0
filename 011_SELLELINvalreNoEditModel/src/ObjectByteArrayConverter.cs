/*
 * Converts objects to byte arrays and back with BinaryFormatter, logging problems to the shared
 * SystemLog logger instead of throwing. Both methods turn a serialization failure into a null
 * return, so a null result means the conversion did not happen and callers must check for it.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using log4net;

namespace SELLELIN.valreNo.EditModel
{
    public class ObjectByteArrayConverter
    {
        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        public static byte[] ObjToByteArray(object obj)
        {
            if (obj == null)
            {
                systemLog.Error("EditModel: object to serialize is null.");
                // Null input is logged as an error and not serialized, which gives the same null
                // result as a failed conversion.
                return null;
            }

            MemoryStream memStream = new MemoryStream();
            BinaryFormatter binFormatter = new BinaryFormatter();
            try
            {
                binFormatter.Serialize(memStream, obj);
                return memStream.ToArray();
            }
            catch (Exception ex)
            {
                systemLog.Fatal("EditModel: Exception occurred using BinaryFormatter to serialize object to byte array.", ex);
                return null;
            }
            finally 
            {
                memStream.Close();
            }
        }

        public static object ByteArrayToObj(byte[] buf)
        {
            MemoryStream memStream = new MemoryStream(buf);
            BinaryFormatter binFormatter = new BinaryFormatter();
            try
            {
                // buf is expected to hold bytes produced by ObjToByteArray; any deserialization
                // error is logged as fatal and yields null.
                return binFormatter.Deserialize(memStream);
            }
            catch (Exception ex)
            {
                systemLog.Fatal("EditModel: Exception occurred using BinaryFormatter to deserialize byte array to object.", ex);
                return null;
            }
        }
    }
}
