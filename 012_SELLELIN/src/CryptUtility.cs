/*
 * Serializes XML documents to text, files and streams, and stores RSA keys as XML. EncryptXML
 * builds one byte array in a fixed order: a length byte and the RSA-encrypted Rijndael key, a
 * length byte and the RSA-encrypted IV, a 4-byte big-endian size from ByteUtility.AppendUint, then
 * the Rijndael ciphertext of the document's OuterXml. DecryptXML reads these fields back in
 * exactly that order, so a change to the layout must be made in both methods together.
 */
using System.IO;
using System.Security.Cryptography;
using SELLELIN.Tools;

namespace SELLELIN
{
    /// <summary>
    /// Utility class for writing xml documents to strings, streams and files.
    /// </summary>
    public sealed class XmlUtility
    {
        public static string XmlToString(IXmlDocument doc)
        {
            // The document is written into this in-memory buffer and then read back as text; it is
            // rewound at the Position line so ReadToEnd starts at the first byte instead of the
            // end.
            MemoryStream memStream = new MemoryStream();
            // Text is encoded as UTF-16 here; the StreamReader below takes the encoding from the
            // byte order mark at the start of the stream.
            var xmlWriter = new System.Xml.XmlTextWriter(memStream, System.Text.Encoding.Unicode);
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            doc.WriteContentTo(xmlWriter);
            // Flushing before the rewind is required: until then some output may still sit in the
            // writer's buffer and would be missing from the returned string.
            xmlWriter.Flush();
            memStream.Flush();
            memStream.Position = 0;
            var streamReader = new StreamReader(memStream);
            return streamReader.ReadToEnd();
        }

        public static void WriteXmlDocumentToFile(string filename, IXmlDocument doc, bool flushMetadata)
        {
            // The using block closes the file before FlushMetadata reopens it by name, so the
            // flush sees the complete written content.
            using (var fileXmlWriter = new System.Xml.XmlTextWriter(filename, System.Text.Encoding.ASCII))
            {
                fileXmlWriter.Formatting = System.Xml.Formatting.Indented;
                doc.WriteContentTo(fileXmlWriter);
                fileXmlWriter.Flush();
            }

            // The metadata flush is optional because FileUtility.FlushMetadata may slow the call;
            // it logs failures rather than throwing.
            if (flushMetadata)
            {
                FileUtility.FlushMetadata(filename);
            }
        }

        /// <summary>
        /// Unlike XmlToString, the output is ASCII and not indented. The returned stream is
        /// positioned at 0 and belongs to the caller to dispose.
        /// </summary>
        public static Stream CreateStreamFromXmlDoc(IXmlDocument doc)
        {
            MemoryStream memStream = new MemoryStream();
            var xmlWriter = new System.Xml.XmlTextWriter(memStream, System.Text.Encoding.ASCII);
            doc.WriteContentTo(xmlWriter);
            xmlWriter.Flush();
            memStream.Flush();
            memStream.Seek(0, SeekOrigin.Begin);
            return memStream;
        }

        private static readonly log4net.ILog systemLog = log4net.LogManager.GetLogger("SystemLog");
    }
}

namespace SELLELIN
{
    /// <summary>
    /// Utility class for dealing with keys and encryption of xml.
    /// </summary>
    public sealed class CryptoUtility
    {
        /// <summary>
        /// The whole file is read as the provider's XML key string. The finally block closes the
        /// reader whether or not FromXmlString throws.
        /// </summary>
        public static RSACryptoServiceProvider LoadKey(string keyFile)
        {
			StreamReader keyReader = null;

			try
			{
				keyReader = new StreamReader(keyFile);
				RSACryptoServiceProvider key = new RSACryptoServiceProvider();
				key.FromXmlString(keyReader.ReadToEnd());
				return key;
			}
			finally
			{
				if (keyReader != null)
				{
					keyReader.Close();
				}
			}
        }

        /// <summary>
        /// includePrivate decides whether the private key parameters are written along with the
        /// public ones.
        /// </summary>
        public static void SaveKey(string filename, RSACryptoServiceProvider key, bool includePrivate)
        {
            StreamWriter keyWriter = null;
            try
            {
                keyWriter = new StreamWriter(filename);
                keyWriter.Write(key.ToXmlString(includePrivate));
                keyWriter.Close();
            }
            finally
            {
                if (keyWriter != null)
                {
                    keyWriter.Close();
                }
            }
        }

        /// <summary>
        /// Encrypts an xml document using RSA and Rijndael
        /// </summary>
        /// <param name="doc">XML document to be encrypted</param>
        /// <param name="provider">RSACryptoServiceProvider object, should only provide public key for encryption</param>
        /// <returns>Encrypted document</returns>
        public static byte[] EncryptXML(IXmlDocument doc, RSACryptoServiceProvider provider)
        {
            MemoryStream result = new MemoryStream();
            // A new RijndaelManaged generates a fresh random key and IV, so every call encrypts
            // under a different session key.
            RijndaelManaged rm = new RijndaelManaged();
            // The false argument selects PKCS#1 v1.5 padding; DecryptXML must pass the same flag.
            byte[] keyBytes = provider.Encrypt(rm.Key, false);
            // One length byte goes before each RSA blob so the reader knows how many bytes to
            // take.
            result.WriteByte((byte)keyBytes.Length);
            result.Write(keyBytes, 0, keyBytes.Length);
            byte[] ivBytes = provider.Encrypt(rm.IV, false);
            result.WriteByte((byte)ivBytes.Length);
            result.Write(ivBytes, 0, ivBytes.Length);
            // DecryptXML reads a 4-byte message size before the encrypted text.
            string xml = doc.OuterXml;
            byte[] sizeBytes = new byte[sizeof(int)];
            int sizeOffset = 0;
            // The size is the UTF-8 byte count with no byte order mark, matching the StreamWriter
            // below, whose default encoding is the same.
            ByteUtility.AppendUint(sizeBytes, (uint)new System.Text.UTF8Encoding(false).GetByteCount(xml), ref sizeOffset);
            result.Write(sizeBytes, 0, sizeBytes.Length);

            ICryptoTransform encryptor = rm.CreateEncryptor();
            // The ciphertext is appended to the same MemoryStream, directly after the header
            // bytes.
            CryptoStream cs = new CryptoStream(result, encryptor, CryptoStreamMode.Write);
            StreamWriter stw = new StreamWriter(cs);
            stw.Write(xml);
            // Closing the StreamWriter flushes the text and closes the CryptoStream, which writes
            // the final padded block; ToArray still works on the closed MemoryStream.
            stw.Close();
            cs.Close();
            result.Close();
            return result.ToArray();
        }

        /// <summary>
        /// Decrypts a stream
        /// </summary>
        /// <param name="inStream">Encrypted input stream.</param>
        /// <param name="provider">RSACryptoServiceProvider object, should only provide private key for decryption.</param>
        /// <returns>Decrypted xml document.</returns>
        public static IXmlDocument DecryptXML(Stream inStream, RSACryptoServiceProvider provider)
        {
            // Fields are read in the order EncryptXML wrote them: key length, key, IV length, IV,
            // size.
            byte keyLength = (byte)inStream.ReadByte();
            byte[] key = new byte[keyLength];
            inStream.Read(key, 0, key.Length);
            byte[] decryptedKey = provider.Decrypt(key, false);
            byte ivLength = (byte)inStream.ReadByte();
            byte[] iv = new byte[ivLength];
            inStream.Read(iv, 0, iv.Length);
            byte[] decryptedIV = provider.Decrypt(iv, false);
            byte[] messageSizeBytes = new byte[4];
            // These four bytes must be consumed so that the CryptoStream starts exactly at the
            // ciphertext.
            inStream.Read(messageSizeBytes, 0, 4);
            int messageSize = ByteUtility.Int32FromBytes(messageSizeBytes, 0);
            RijndaelManaged rm = new RijndaelManaged();
            // The decryptor uses the key and IV recovered from the header, not the random ones
            // this new instance generated.
            ICryptoTransform decryptor = rm.CreateDecryptor(decryptedKey, decryptedIV);
            CryptoStream cs = new CryptoStream(inStream, decryptor, CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs);
            // Decryption reads until inStream ends, so the ciphertext must be the last thing in
            // the stream.
            string output = sr.ReadToEnd();
            IXmlDocument doc = new XmlDocumentImpl();
            doc.Load(new StringReader(output));
            return doc;
        }
    }
}
