/*
 * Tests big-endian byte framing and RSA encryption of XML through a key file. One test writes a
 * length-prefixed string and reads it back. Another packs five numbers into one buffer with a
 * running offset and decodes each one. The third round-trips a document through a public key saved
 * to a temporary file and loaded again.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SELLELIN;
using SELLELIN.Tools;
using Xunit;

namespace Program.Tests.Sellelin
{
    public class ByteAndCryptTests
    {
        [Fact]
        public void WriteStringFramesWithBigEndianLengthAndReadStringReadsItBack()
        {
            var stream = new MemoryStream();
            ByteUtility.WriteString(stream, "<Command Type=\"Login\"/>");

            byte[] bytes = stream.ToArray();
            // The prefix holds the text length, 23 characters, with the most significant byte
            // first.
            Assert.Equal(new byte[] { 0, 0, 0, 23 }, bytes.Take4());
            Assert.Equal("<Command Type=\"Login\"/>", Encoding.ASCII.GetString(bytes, 4, bytes.Length - 4));

            // Writing leaves the stream at its end, so it is rewound before reading.
            stream.Position = 0;
            Assert.Equal("<Command Type=\"Login\"/>", ByteUtility.ReadString(stream));
        }

        [Fact]
        public void AppendedValuesAreBigEndianAndReadBack()
        {
            // The buffer is 2 + 4 + 8 + 4 + 8 = 26 bytes, so the uint64 starts at 6, the float at
            // 14 and the double at 18.
            var buf = new byte[2 + 4 + 8 + 4 + 8];
            int offset = 0;
            ByteUtility.AppendUint16(buf, 0x0102, ref offset);
            ByteUtility.AppendUint(buf, 0x2E05F829, ref offset);
            ByteUtility.AppendUint64(buf, 0x0102030405060708UL, ref offset);
            ByteUtility.AppendFloat(buf, 1.5f, ref offset);
            ByteUtility.AppendDouble(buf, -2.25, ref offset);

            // Each append moves offset on by the width it wrote, so offset ends at 26.
            Assert.Equal(buf.Length, offset);
            Assert.Equal(new byte[] { 0x01, 0x02, 0x2E, 0x05, 0xF8, 0x29 }, new[] { buf[0], buf[1], buf[2], buf[3], buf[4], buf[5] });
            Assert.Equal((ushort)0x0102, ByteUtility.Uint16FromBytes(buf, 0));
            Assert.Equal(0x2E05F829u, ByteUtility.Uint32FromBytes(buf, 2));
            Assert.Equal(0x0102030405060708UL, ByteUtility.Uint64FromBytes(buf, 6));
            Assert.Equal(1.5f, ByteUtility.Float32FromBytes(buf, 14));
            Assert.Equal(-2.25, ByteUtility.Float64FromBytes(buf, 18));
        }

        [Fact]
        public void XmlEncryptedWithASavedKeyDecryptsWithThePrivateKey()
        {
            var key = new RSACryptoServiceProvider(1024);
            string keyFile = Path.GetTempFileName();
            // The later PublicOnly assertion expects a key saved with false to reload without its
            // private part.
            CryptoUtility.SaveKey(keyFile, key, false);
            RSACryptoServiceProvider publicKey = CryptoUtility.LoadKey(keyFile);
            File.Delete(keyFile);

            IXmlDocument doc = new XmlDocumentImpl();
            IXmlElement settings = doc.CreateElement("Settings");
            settings.SetAttribute("Host", "appliance-1");
            doc.AppendChild(settings);

            byte[] encrypted = CryptoUtility.EncryptXML(doc, publicKey);
            // Only the original key has the private half that decryption needs.
            IXmlDocument decrypted = CryptoUtility.DecryptXML(new MemoryStream(encrypted), key);

            Assert.True(publicKey.PublicOnly);
            Assert.Equal("appliance-1", decrypted.DocumentElement.GetAttribute("Host"));
        }
    }

    static class ByteArrayExtensions
    {
        /// <summary>
        /// An array shorter than four bytes makes this throw IndexOutOfRangeException.
        /// </summary>
        public static byte[] Take4(this byte[] bytes)
        {
            return new[] { bytes[0], bytes[1], bytes[2], bytes[3] };
        }
    }
}
