/*
 * Provides AES encryption and decryption functoids that share key parsing and config validation
 * through an abstract base class. The key comes from the "Key" config string as space-separated
 * hex bytes, and its size comes from "KeyLength" in bits. Data and IV arrive as lists of boxed
 * bytes and are converted with FunctoidUtil.ParmToByteArray. Both Execute methods run the bytes
 * through a CryptoStream with PKCS7 padding and box the output bytes back into a list under "Out".
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.Exceptions;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    /// <summary>
    /// Gives both AES functoids one place that checks that the KeyLength and Key settings agree
    /// before the functoids run.
    /// </summary>
    public abstract class AesFunctoidType : IFunctoidType
    {
        /// <summary>
        /// Returns at most one message: the first problem found stops the checks, either by an
        /// early return or by an exception.
        /// </summary>
        public override List<string> ValidateCfgParms(Dictionary<string, string> cfgParms)
        {
            List<string> errors = new List<string>();
            try
            {
                // We've already validated that the KeyLength parameter was present
                int keyLen = int.Parse(cfgParms["KeyLength"]);
                // Only the three AES key sizes pass, so a value such as "64" is reported here and
                // the key itself is never parsed.
                if (keyLen != 128 && keyLen != 192 && keyLen != 256)
                {
                    errors.Add("Key length must be 128, 192, or 256 bits");
                    return errors;
                }

                // The Key static parm declares a null default. A present but null entry is
                // reported by the check below, while a missing entry throws KeyNotFoundException
                // and ends up in the catch block.
                string keyStr = cfgParms["Key"];
                if (keyStr == null)
                {
                    errors.Add("The key is undefined. You must define a key.");
                    return errors;
                }
                // The parsed bytes are thrown away, so this call only serves to raise a
                // MappingException or a conversion error on a key that is malformed or the wrong
                // length.
                ParseKey(keyStr, keyLen);                
            }
            catch (Exception e)
            {
                // A bad number in KeyLength, a missing key, a length mismatch or a bad hex token
                // all end up here as one message.
                errors.Add(e.Message);
            }
            return errors;
        }

        /// <summary>
        /// Converts a key written as hex byte tokens into bytes and requires exactly
        /// expectedLenBits / 8 tokens. For example, 128 bits needs 16 tokens such as "11 22 ...
        /// ff".
        /// </summary>
        public static byte[] ParseKey(string keyStr, int expectedLenBits)
        {
            keyStr = keyStr.Trim();
            // The split is on single spaces after trimming, so two spaces in a row produce an
            // extra empty token, and the count no longer matches.
            string[] bytes = keyStr.Split(' ');
            if (bytes.Length != expectedLenBits / 8)
                throw new MappingException("Key " + keyStr + " does not match length " + expectedLenBits + " bits");
            
            byte[] keyBytes = new byte[bytes.Length];            
            for (int i = 0; i < bytes.Length; i++)
                keyBytes[i] = Convert.ToByte(bytes[i], 16);
            return keyBytes;
        }
    }

    /// <summary>
    /// Encrypts the Data bytes with the configured key and the IV supplied as a runtime input.
    /// </summary>
    public class AesEncryptFunctoidType : AesFunctoidType
    {
        public override string Name { get { return "AES_ENCRYPT"; } }
        public override string Description { get { return "Encrypts a BYTE array using AES."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> parms = new List<FunctoidParm>();
                DataType array = new DataType(BaseType.UINT8, null, int.MaxValue);
                parms.Add(new FunctoidParm("Data", array));
                parms.Add(new FunctoidParm("IV", array));
                return parms;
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

        public override List<StaticParm> StaticParms
        {
            get
            {
                return new List<StaticParm>
                    {
                        new StaticParm("KeyLength", "Key length in bits", "128"),
                        new StaticParm("Key", "Encryption key, e.g. 11 22 33 44 55 aa bb cc", null),
                    };
            }
        }

        /// <summary>
        /// Parses KeyLength and Key again on every call, so settings that ValidateCfgParms rejected
        /// will throw here instead.
        /// </summary>
        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            int keyLen = int.Parse(cfgParms["KeyLength"]);
            byte[] dataBytes = FunctoidUtil.ParmToByteArray((List<object>)parms["Data"]);
            byte[] keyBytes = ParseKey(cfgParms["Key"], keyLen);
            byte[] iv = FunctoidUtil.ParmToByteArray((List<object>)parms["IV"]);
            byte[] results;
            MemoryStream ms = new MemoryStream();
            using (Aes aes = Aes.Create("AesManaged"))
            {
                // With PKCS7 padding the ciphertext is always rounded up to the next 16-byte
                // block, and a full extra block is added when the input is already aligned. For
                // example, 20 bytes encrypt to 32 and 16 bytes also encrypt to 32.
                aes.Padding = PaddingMode.PKCS7;
                // The KeySize matches keyBytes because ParseKey has already enforced keyLen / 8
                // bytes.
                aes.KeySize = keyLen;
                aes.Key = keyBytes;
                // The IV setter accepts only a 16-byte block, and any other length from the IV
                // input throws CryptographicException.
                aes.IV = iv;

                // The final padded block is written only when this CryptoStream is disposed. That
                // is why ms is read after the using block ends and not inside it.
                using (CryptoStream encryptor = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    encryptor.Write(dataBytes, 0, dataBytes.Length);
                }
            }

            // MemoryStream.ToArray still works after the CryptoStream has closed ms.
            results = ms.ToArray();
            List<object> resultsObj = new List<object>();
            // The bytes are boxed one by one into a List<object>, which is the array form the
            // other functoids expect, for example as the Data input of AES_DECRYPT.
            foreach (byte b in results)
                resultsObj.Add(b);
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            outParms["Out"] = resultsObj;
            return outParms;
        }
    }

    /// <summary>
    /// Reverses AesEncryptFunctoidType and needs the same key, the same IV and the same KeyLength
    /// setting.
    /// </summary>
    public class AesDecryptFunctoidType : AesFunctoidType
    {
        public override string Name { get { return "AES_DECRYPT"; } }
        public override string Description { get { return "Decrypts a BYTE array using AES."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> parms = new List<FunctoidParm>();
                DataType array = new DataType(BaseType.UINT8, null, int.MaxValue);
                parms.Add(new FunctoidParm("Data", array));
                parms.Add(new FunctoidParm("IV", array));
                return parms;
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

        public override List<StaticParm> StaticParms
        {
            get
            {
                return new List<StaticParm>
                    {
                        new StaticParm("KeyLength", "Key length in bits (128, 192, or 256)", "128"),
                        new StaticParm("Key", "Encryption key, e.g. 11 22 33 44 55 aa bb cc", null)
                    };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            int keyLen = int.Parse(cfgParms["KeyLength"]);
            byte[] dataBytes = FunctoidUtil.ParmToByteArray((List<object>)parms["Data"]);
            byte[] keyBytes = ParseKey(cfgParms["Key"], keyLen);
            byte[] iv = FunctoidUtil.ParmToByteArray((List<object>)parms["IV"]);

            byte[] results;
            MemoryStream ms = new MemoryStream();
            using (Aes aes = Aes.Create("AesManaged"))
            {
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = keyLen;
                aes.Key = keyBytes;
                aes.IV = iv;

                // The decryptor strips the PKCS7 padding when the stream is disposed. A wrong key
                // or IV, or truncated ciphertext, usually fails at that point with
                // CryptographicException and not at the Write call.
                using (CryptoStream encryptor = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    encryptor.Write(dataBytes, 0, dataBytes.Length);
                }
            }

            // The plaintext length is the ciphertext length minus the 1 to 16 padding bytes that
            // were removed.
            results = ms.ToArray();
            List<object> resultsObj = new List<object>();
            foreach (byte b in results)
                resultsObj.Add(b);
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            outParms["Out"] = resultsObj;
            return outParms;
        }
    }
}
