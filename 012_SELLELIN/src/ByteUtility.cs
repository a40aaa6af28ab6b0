using System;
using System.Net.Sockets;
using System.Text;
using System.IO;

namespace SELLELIN
{
    /// <summary>
    /// Utility methods to help simplify common byte and data manipulations in networking.
    /// </summary>
    /// <remarks>
    /// This class supports, Bit Bools, Bools, short, int, float, double, and string primitives.
    /// </remarks>
    public sealed class ByteUtility
    {
        #region AppendType typeVar, byte[] messageVar, ref int offsetVar
        /// <summary>
        /// Appends a string to a byte array.  
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to hold the string.</remarks>
        /// <param name="messageVar">Byte array to perform this operation on.</param>
        /// <param name="s">String to be appened.</param>
        /// <param name="offsetVar">Offset for where to start appending.</param>
        /// <param name="maxBytesToUse">Appends the string, but no more than the maxBytesToUse</param>
        public static void AppendString(byte[] message, String s, ref int offset, int maxBytesToUse)
        {
            // Truncation counts characters, and ASCII writes one byte per character, so no more
            // than maxBytesToUse bytes are written. A null s throws before anything is written.
            if (s.Length > maxBytesToUse)
            {
                s = s.Substring(0, maxBytesToUse);
            }
            // Characters outside ASCII are written as '?'. The offset advances by the truncated
            // length, not by maxBytesToUse.
            Encoding.ASCII.GetBytes(s, 0, s.Length, message, offset);
            offset += s.Length;
        }

        /// <summary>
        /// Appends a bit bool to the middle to a byte array.  
        /// <example>
        /// The following example appends a bit bool false with id third bit.
        /// <code>
        /// ByteUtility.AppendbitBool(message, false, 0, 2, 3);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="message">Byte array to perform this operation on.</param>
        /// <param name="value">Value of the bit bool.</param>
        /// <param name="offset">Offset for where to start appending.</param>
        /// <param name="elementSize">Number of bytes used to hold all the bit bools.</param>
        /// <param name="bitId">The id of the bit bool to be appended.</param>
        public static void AppendBitBool(byte[] message, bool value, ref int offset, int elementSize, int bitId)
        {
            // Bit ids are numbered from the last byte of the element backwards. With elementSize
            // 2, bitId 3 lands in byte offset+1 with mask 0x08, and bitId 10 lands in byte
            // offset+0 with mask 0x04. A bitId of elementSize*8 or more indexes before the
            // element.
            int currentOffset = offset + (elementSize - bitId / 8 - 1);
            int bit = bitId % 8;
            byte bitByte = (byte)(1 << bit);
            if (value)
            {
                message[currentOffset] |= bitByte;
            }
            else
            {
                // Only the selected bit is cleared, so other flags sharing the byte keep their
                // values.
                message[currentOffset] &= (byte)~bitByte;
            }
            // Every call advances offset past the whole element, even though only one bit changed.
            offset += elementSize;
        }

        /// <summary>
        /// Appends a bool (C# size bool) to a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to accept the bool.</remarks>
        /// <param name="messageVar">Byte array to perform this operation on.</param>
        /// <param name="val">Value of bool to be appended.</param>
        /// <param name="offsetVar">Offset for where to start appending.</param>
        public static void AppendBool(byte[] message, bool val, ref int offset)
        {
            // BoolFromByte treats only exactly 1 as true, so this pair round-trips.
            message[offset] = (val) ? (byte)1 : (byte)0;
            ++offset;
        }

        /// <summary>
        /// Writes big-endian, most significant byte first: 0x1234 becomes 0x12, 0x34.
        /// Uint16FromBytes reads it back.
        /// </summary>
        public static void AppendUint16(byte[] message, ushort val, ref int offset)
        {
            message[offset + 1] = (byte)(val & 0x00ff);
            val = (ushort)(val >> 8);

            message[offset] = (byte)(val & 0x00ff);

            offset += sizeof(ushort);
        }

        /// <summary>
        /// Appends a uint (C# size uint) to a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to accept the uint.</remarks>
        /// <param name="messageVar">Byte array to perform this operation on.</param>
        /// <param name="val">Value of uint to be appended.</param>
        /// <param name="offsetVar">Offset for where to start appending.</param>
        public static void AppendUint(byte[] message, uint val, ref int offset)
        {
            // add big endian of val
            message[offset + 3] = (byte)(val & 0xff);
            // The low byte has already been stored at offset+3, so each shift exposes the next
            // higher byte for the next lower index. 0x01020304 is written as 01 02 03 04.
            val >>= 8;

            message[offset + 2] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 1] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 0] = (byte)(val & 0xff);
            val >>= 8;

            // Always advances by 4, matching Uint32FromBytes and ReadUint.
            offset += sizeof(uint);
        }

        /// <summary>
        /// Appends a ulong (C# size ulong) to a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to accept the ulong.</remarks>
        /// <param name="messageVar">Byte array to perform this operation on.</param>
        /// <param name="val">Value of ulong to be appended.</param>
        /// <param name="offsetVar">Offset for where to start appending.</param>
        public static void AppendUint64(byte[] message, ulong val, ref int offset)
        {
            // add big endian of val
            message[offset + 7] = (byte)(val & 0xff);
            // Same big-endian layout as AppendUint across 8 bytes. Uint64FromBytes reads it back.
            val >>= 8;

            message[offset + 6] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 5] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 4] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 3] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 2] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 1] = (byte)(val & 0xff);
            val >>= 8;

            message[offset + 0] = (byte)(val & 0xff);
            val >>= 8;

            offset += sizeof(ulong);
        }

        /// <summary>
        /// Appends a float (C# size float) to a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to accept the float.</remarks>
        /// <param name="buf">Byte array to perform this operation on.</param>
        /// <param name="val">Value of float to be appended.</param>
        /// <param name="offset">Offset for where to start appending.</param>
        public static unsafe void AppendFloat(byte[] buf, float val, ref int offset)
        {
            // val is a by-value parameter, so taking its address needs no pinning.
            byte* valByte = (byte*)&val;
            // Reversing the in-memory bytes puts the IEEE 754 bits most significant byte first
            // when the host is little-endian. Float32FromBytes undoes the same reversal.
            buf[offset] = *(valByte + 3);
            buf[offset + 1] = *(valByte + 2);
            buf[offset + 2] = *(valByte + 1);
            buf[offset + 3] = *(valByte + 0);
            offset += sizeof(float);
        }

        /// <summary>
        /// Appends a double (C# size double) to a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to accept the double.</remarks>
        /// <param name="buf">Byte array to perform this operation on.</param>
        /// <param name="val">Value of double to be appended.</param>
        /// <param name="offset">Offset for where to start appending.</param>
        public static unsafe void AppendDouble(byte[] buf, double val, ref int offset)
        {
            // Same byte reversal as AppendFloat across 8 bytes. Float64FromBytes undoes it.
            byte* valByte = (byte*)&val;
            buf[offset] = *(valByte + 7);
            buf[offset + 1] = *(valByte + 6);
            buf[offset + 2] = *(valByte + 5);
            buf[offset + 3] = *(valByte + 4);
            buf[offset + 4] = *(valByte + 3);
            buf[offset + 5] = *(valByte + 2);
            buf[offset + 6] = *(valByte + 1);
            buf[offset + 7] = *(valByte + 0);
            offset += sizeof(double);
        }
        #endregion

        #region typeVar varNameVar = typeFromBytes(byte[] messageVar, ref int offsetsetVar)
        /// <summary>
        /// Reads a bit bool from  byte array
        /// <example>
        /// The following example reads the third bit of the last byte.
        /// <code>
        /// bool var = ByteUtility.BitBoolFromBytes(message, offset, 3);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="message">Byte array to retrieve the bit bool from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <param name="elementSize">The number of bytes that the stream of bit bools took up.</param>
        /// <param name="bitId">The id of the bit bool to ge retreived from the byte array.</param>
        /// <returns>Bool value from the byte array.</returns>
        public static bool BitBoolFromBytes(byte[] buf, int offset, int elementSize, int bitId)
        {
            // Uses the same layout as AppendBitBool: bit ids count from the last byte of the
            // element backwards. Unlike the append, nothing is advanced.
            int currentOffset = offset + (elementSize - bitId / 8 - 1);
            int bit = bitId % 8;
            byte bitByte = (byte)(1 << bit);
            // Any set bit under the mask reads as true.
            return !((buf[currentOffset] & bitByte) == 0);
        }

        /// <summary>
        /// Extracts a C# ushort from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct ushort data.</remarks>
        /// <param name="buf">Byte array to retrieve the ushort from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>ushort value from the byte array.</returns>
        public static ushort Uint16FromBytes(byte[] buf, int offset)
        {
            // Big-endian: the byte at offset is the high byte.
            ushort var = buf[offset];
            var <<= 8;
            var += buf[offset + 1];
            return var;
        }

        /// <summary>
        /// Extracts a C# uint from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct uint data.</remarks>
        /// <param name="buf">Byte array to retrieve the uint from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>uint value from the byte array.</returns>
        public static uint Uint32FromBytes(byte[] buf, int offset)
        {
            // Accumulates big-endian: bytes 01 02 03 04 give 0x01020304.
            uint var = buf[offset];
            var <<= 8;
            var += buf[offset + 1];
            var <<= 8;
            var += buf[offset + 2];
            var <<= 8;
            var += buf[offset + 3];
            return var;
        }

        /// <summary>
        /// Extracts a C# ulong from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct ulong data.</remarks>
        /// <param name="buf">Byte array to retrieve the ulong from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>ulong value from the byte array.</returns>
        public static ulong Uint64FromBytes(byte[] buf, int offset)
        {
            ulong var = buf[offset];
            var <<= 8;
            var += buf[offset + 1];
            var <<= 8;
            var += buf[offset + 2];
            var <<= 8;
            var += buf[offset + 3];
            var <<= 8;
            var += buf[offset + 4];
            var <<= 8;
            var += buf[offset + 5];
            var <<= 8;
            var += buf[offset + 6];
            var <<= 8;
            var += buf[offset + 7];
            return var;
        }

        /// <summary>
        /// Extracts a C# bool from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct bool data.</remarks>
        /// <param name="buf">Byte array to retrieve the bool from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>bool value from the byte array.</returns>
        public static bool BoolFromByte(byte[] buf, int offset)
        {
            // Only the value 1 is true; 2 or 0xFF read as false.
            return (buf[offset] == 1) ? true : false;
         }

        /// <summary>
        /// Extracts a C# short from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct short data.</remarks>
        /// <param name="buf">Byte array to retrieve the short from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>short value from the byte array.</returns>
        public static short Int16FromBytes(byte[] buf, int offset)
        {
            // Each compound assignment narrows back to short, so a high byte of 0x80 or more gives
            // a negative value: FF FE reads as -2.
            short var = buf[offset];
            var <<= 8;
            var += buf[offset + 1];
            return var;
        }

        /// <summary>
        /// Extracts a C# int from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct int value.</remarks>
        /// <param name="buf">Byte array to retrieve the int from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>int value from the byte array.</returns>
        public static int Int32FromBytes(byte[] buf, int offset)
        {
            // Shifting into the sign bit gives negative results in the default unchecked context:
            // FF FF FF FE reads as -2.
            int var = buf[offset];
            var <<= 8;
            var += buf[offset + 1];
            var <<= 8;
            var += buf[offset + 2];
            var <<= 8;
            var += buf[offset + 3];
            return var;
        }

        /// <summary>
        /// Extracts a C# long from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct long data.</remarks>
        /// <param name="buf">Byte array to retrieve the long from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>long value from the byte array.</returns>
        public static long Int64FromBytes(byte[] buf, int offset)
        {
            // As with Int32FromBytes, a first byte of 0x80 or more yields a negative long.
            long var = buf[offset];
            var <<= 8;
            var += buf[offset + 1];
            var <<= 8;
            var += buf[offset + 2];
            var <<= 8;
            var += buf[offset + 3];
            var <<= 8;
            var += buf[offset + 4];
            var <<= 8;
            var += buf[offset + 5];
            var <<= 8;
            var += buf[offset + 6];
            var <<= 8;
            var += buf[offset + 7];
            return var;
        }

        /// <summary>
        /// Extracts a C# float from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct float data.</remarks>
        /// <param name="buf">Byte array to retrieve the float from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>float value from the byte array.</returns>
        public static unsafe float Float32FromBytes(byte[] buf, int offset)
        {
            // The bytes are reversed into a temporary array, which is pinned so its contents can
            // be reinterpreted as a float. This is the inverse of AppendFloat.
            fixed (byte* o = new byte[4] {buf[offset + 3], buf[offset+ 2], buf[offset + 1],buf[offset]})
            {
                    return *(float*)o;
            }
        }

        /// <summary>
        /// Extracts a C# double from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct double data.</remarks>
        /// <param name="buf">Byte array to retrieve the double from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>double value from the byte array.</returns>
        public static unsafe double Float64FromBytes(byte[] buf, int offset)
        {
            // Same reversal and pinning as Float32FromBytes, over 8 bytes.
            fixed (byte* o = new byte[8] { buf[offset + 7], buf[offset + 6], buf[offset + 5], buf[offset + 4], buf[offset + 3], buf[offset + 2], buf[offset + 1], buf[offset] })
            {
                return *(double*)o;
            }
        }

        /// <summary>
        /// Extracts a C# char from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array has the correct char data.</remarks>
        /// <param name="buf">Byte array to retrieve the wchar_t from.</param>
        /// <param name="offset">Offset within the byte array to the desired byte.</param>
        /// <returns>char value from the byte array.</returns>
        public static char WCharFromBytes(byte[] buf, int offset)
        {
            // Reads a big-endian UTF-16 code unit: bytes 00 41 give 'A'.
            char var = (char)buf[offset];
            var <<= (char)(8);
            var += (char)((ushort)buf[offset + 1]);
            return var;
        }

        /// <summary>
        /// Extracts a C# String from a byte array.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the byte array is large enough to hold the string.</remarks>
        /// <param name="messageVar">Byte array to perform this operation on.</param>
        /// <param name="offsetVar">Offset for where to start reading.</param>
        /// <param name="len">Length of the string.</param>
        /// <returns>A string from the byte array.</returns>
        public static string StringFromBytes(byte[] buf, int offset, int len)
        {
            // Stops at the first zero byte inside len, so zero-padded fixed-width fields come back
            // without padding. With no zero byte, all len bytes are decoded.
            for (int i = 0; i < len; ++i)
            {
                if (buf[offset + i] == 0)
                {
                    len = i;
                    break;
                }
            }
            return new string(Encoding.ASCII.GetChars(buf, offset, len));
        }
        #endregion

        /// <summary>
        /// Reads a string from a socket.
        /// </summary>
        /// <param name="socket">Socket to read the string from.</param>
        /// <returns>A string from the socket.</returns>
        public static string ReadString(Socket socket)
        {
            // Wire format is a 4-byte big-endian length followed by that many ASCII bytes, the
            // mirror of WriteString. A length of 0 yields an empty string.
            uint size = ReadUint(socket);
            byte[] buf = ReadSizedBytes(socket, size);
            return Encoding.ASCII.GetString(buf);
        }

        public static string ReadString(Stream stream)
        {
            uint size = ReadUint(stream);
            byte[] buf = ReadSizedBytes(stream, size);
            return Encoding.ASCII.GetString(buf);
        }

        /// <summary>
        /// Caps the temporary read buffer, so a large declared size does not allocate the whole
        /// amount before any data arrives.
        /// </summary>
        private const uint READ_CHUNK_SIZE = 8192;

        private static byte[] ReadSizedBytes(Socket socket, uint size)
        {
            using (var result = new MemoryStream())
            {
                // Sized to the smaller of size and the cap, so short strings do not allocate 8192
                // bytes. A size of 0 gives an empty chunk and the loop never runs.
                byte[] chunk = new byte[Math.Min(size, READ_CHUNK_SIZE)];
                uint remaining = size;
                while (remaining > 0)
                {
                    int toRead = (int)Math.Min(remaining, (uint)chunk.Length);
                    // The chunk is reused from its start on every pass, so the offset is reset
                    // each time.
                    int offset = 0;
                    // Blocks until toRead bytes have arrived, or throws when the connection closes
                    // first.
                    ReadBytes(socket, chunk, ref offset, toRead);
                    result.Write(chunk, 0, toRead);
                    remaining -= (uint)toRead;
                }
                return result.ToArray();
            }
        }

        private static byte[] ReadSizedBytes(Stream stream, uint size)
        {
            using (var result = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(size, READ_CHUNK_SIZE)];
                uint remaining = size;
                while (remaining > 0)
                {
                    int toRead = (int)Math.Min(remaining, (uint)chunk.Length);
                    int offset = 0;
                    // Throws IOException if the stream ends before toRead bytes arrive, so a short
                    // stream never yields a partial string.
                    ReadBytes(stream, chunk, ref offset, toRead);
                    result.Write(chunk, 0, toRead);
                    remaining -= (uint)toRead;
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Writes a string to a socket.
        /// </summary>
        /// <param name="socket">Socket to write the string to.</param>
        public static void WriteString(Socket socket, String s)
        {
            // The length prefix is the character count. This equals the byte count only because
            // ASCII writes one byte per character.
            WriteUint(socket, (uint)s.Length);
            byte[] buf = new byte[s.Length];
            Encoding.ASCII.GetBytes(s, 0, s.Length, buf, 0);
            socket.Send(buf);
        }

        public static void WriteString(Stream stream, String s)
        {
            WriteUint(stream, (uint)s.Length);
            byte[] buf = new byte[s.Length];
            Encoding.ASCII.GetBytes(s, 0, s.Length, buf, 0);
            stream.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Inserts socket data into an array, appends to the offset.
        /// </summary>
        /// <param name="socket">Socket to retrieve the data from.</param>
        /// <param name="buf">Out byte array to put the socket data.</param>
        /// <param name="offset">Offset within the byte array to store the data.</param>
        /// <param name="size">Size of the data the read.</param>
        /// <exception cref="SocketException">Exception thrown when connection is lost, or is unable to read size.</exception>
        public static void ReadBytes(Socket socket, byte[] buf, ref int offset, int size)
        {
            int nRead = 0;
            while (nRead < size)
            {
                // Receive may return fewer bytes than requested, so the loop keeps asking for the
                // remainder.
                int ret = socket.Receive(buf, offset, size - nRead, SocketFlags.None);
                // A zero-byte receive means the peer closed the connection. It is reported as
                // ConnectionReset rather than returning partial data.
                if (ret == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                // Because offset is passed by ref, the caller's offset ends up just past the
                // received data.
                offset += ret;
                nRead += ret;
            }
        }

        public static void ReadBytes(Socket socket, byte[] buf)
        {
            int offset = 0;
            ByteUtility.ReadBytes(socket, buf, ref offset, buf.Length);
        }

        /// <summary>
        /// Inserts stream data into an array, appends to the offset.
        /// </summary>
        /// <param name="Stream">Stream to retrieve the data from.</param>
        /// <param name="buf">Out byte array to put the stream data.</param>
        /// <param name="offset">Offset within the byte array to store the data.</param>
        /// <param name="size">Size of the data the read.</param>
        /// <exception cref="IOException">Exception thrown when the stream ends before size bytes are read.</exception>
        public static void ReadBytes(Stream stream, byte[] buf, ref int offset, int size)
        {
            int nRead = 0;
            while (nRead < size)
            {
                // Read may return fewer bytes than requested. A return of 0 means end of stream
                // and is turned into an IOException.
                int ret = stream.Read(buf, offset, size - nRead);
                if (ret == 0)
                {
                    throw new IOException("No data available");
                }
                offset += ret;
                nRead += ret;
            }
        }

        public static void ReadBytes(Stream stream, byte[] buf)
        {
            int offset = 0;
            ByteUtility.ReadBytes(stream, buf, ref offset, buf.Length);
        }

        /// <summary>
        /// Copies one array to another.
        /// </summary>
        /// <remarks>WARNING: This method assumes that the buffer is large enough to hold the data.</remarks>
        /// <param name="src">Data to copy to the dest.</param>
        /// <param name="dest">Pass by reference array of bytes which the data will be copied to.</param>
        /// <param name="srcOffset">Offset in the source to start the copy.</param>
        /// <param name="destOffset">Offset in the destination to start the copy.</param>
        /// <param name="size">Size to copy the buffer.</param>
        public static void CopyBytes(byte[] src, ref byte[] dest, ulong srcOffset, ulong destOffset, ulong size)
        {
            // Copies forward one byte at a time. If src and dest are the same array and destOffset
            // is above srcOffset, bytes already copied are read again.
            ulong i = 0;
            ulong currentSrcOffset = srcOffset;
            ulong currentDestOffset = destOffset;
            while (i < size)
            {
                dest[currentDestOffset] = src[currentSrcOffset];
                ++i;
                ++currentSrcOffset;
                ++currentDestOffset;
            }
        }

        public static ulong ReadUint64(Socket socket)
        {
            // Reads exactly 8 bytes and decodes them big-endian.
            byte[] buf = new byte[sizeof(ulong)];
            ReadBytes(socket, buf);
            return Uint64FromBytes(buf, 0);
        }

        public static uint ReadUint(Socket socket)
        {
            byte[] buf = new byte[sizeof(uint)];
            ReadBytes(socket, buf);
            return Uint32FromBytes(buf, 0);
        }

        public static uint ReadUint(Stream stream)
        {
            byte[] buf = new byte[sizeof(uint)];
            ReadBytes(stream, buf);
            return Uint32FromBytes(buf, 0);
        }

        public static void WriteUint(Socket socket, uint val)
        {
            byte[] buf = new byte[sizeof(uint)];
            int offset = 0;
            // Encodes with the same big-endian layout that ReadUint decodes.
            ByteUtility.AppendUint(buf, val, ref offset);
            socket.Send(buf);
        }

        public static void WriteUint(Stream stream, uint val)
        {
            byte[] buf = new byte[sizeof(uint)];
            int offset = 0;
            ByteUtility.AppendUint(buf, val, ref offset);
            stream.Write(buf, 0, sizeof(uint));
        }

        /// <summary>
        /// Reads a uint and advances the buffer by the size of a uint.
        /// </summary>
        /// <param name="socket">Socket to read.</param>
        /// <param name="buf">Buffer to append to</param>
        /// <param name="offset">Offset to begin appending. This is advanced by the size of a uint.</param>
        /// <returns>Extracted uint</returns>
        public static uint ReadUint(Socket socket, byte[] buf, ref int offset)
        {
            ReadBytes(socket, buf, ref offset, sizeof(uint));
            // ReadBytes has already advanced offset by 4, so the value starts 4 bytes back.
            uint val = Uint32FromBytes(buf, offset - sizeof(uint));
            return val;
        }
    }
}
