/*
 * Frames unsigned 32-bit integers and ASCII strings over a socket in big-endian byte order. A
 * string is sent as a four-byte length prefix followed by its ASCII bytes, and ReadString mirrors
 * this by reading the prefix through ReadUint and then the body in chunks. Every read goes through
 * ReadBytes, which loops until the requested count arrives.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Utils {
  public static class Util {
    public const uint MAGIC_NUM = 408715741;

    /// <summary>
    /// Writes val most significant byte first into offset..offset+3 and advances offset by 4; for
    /// example, 0x01020304 yields the bytes 01 02 03 04.
    /// </summary>
    public static void AppendUint(byte[] message, uint val, ref int offset) {
      message[offset+3] = (byte) (val & 0xff);
      val >>= 8;

      message[offset+2] = (byte) (val & 0xff);
      val >>= 8;

      message[offset+1] = (byte) (val & 0xff);
      val >>= 8;

      message[offset] = (byte) (val & 0xff);
      val >>= 8;

      offset += 4;
    }

    public static uint Uint32FromBytes(byte[] buf, int offset)
    {
      uint result = buf[offset];
      result <<= 8; result += buf[offset+1];
      result <<= 8; result += buf[offset+2];
      result <<= 8; result += buf[offset+3];
      return result;
    }

    public static void WriteUint(Socket socket, uint val) {
      byte[] buf = new byte[4];
      int offset = 0;
      AppendUint(buf, val, ref offset);
      socket.Send(buf);
    }

    public static void WriteString(Socket socket, String s) {
      // The prefix counts characters, and ASCII encodes each as one byte, so it equals the body
      // length.
      WriteUint(socket, (uint) s.Length);
      byte[] buf = new byte[s.Length];
      Encoding.ASCII.GetBytes(s, 0, s.Length, buf, 0);
      socket.Send(buf);
    }

    public static void ReadBytes(Socket socket, byte[] buf, ref int offset, int size) {
      int num_read = 0;
      while (num_read < size) {
        int num = socket.Receive(buf, offset, size - num_read, SocketFlags.None);
        // Receive returns zero once the peer has closed, so a message cut short surfaces as an
        // exception instead of an endless loop.
        if (num == 0) {
          throw new SocketException((int) SocketError.ConnectionReset);
        }
        offset += num;
        num_read += num;
      }
    }

    public static void ReadBytes(Socket socket, byte[] buf) {
      int offset = 0;
      ReadBytes(socket, buf, ref offset, buf.Length);
    }

    public static uint ReadUint(Socket socket) {
      byte[] buf = new byte[4];

      ReadBytes(socket, buf); 

      return Uint32FromBytes(buf, 0);
    }

    public static string ReadString(Socket socket) {
      uint size = ReadUint(socket);

      using (MemoryStream received = new MemoryStream()) {
        byte[] chunk = new byte[4096];
        uint remaining = size;
        while (remaining > 0) {
          // Reads at most 4096 bytes per pass; for example, a size of 5000 takes 4096 and then
          // 904.
          int count = (int) Math.Min(remaining, (uint) chunk.Length);
          int offset = 0;
          ReadBytes(socket, chunk, ref offset, count);
          received.Write(chunk, 0, count);
          remaining -= (uint) count;
        }

        // GetBuffer can be longer than the data written, so only Length bytes are decoded.
        return Encoding.ASCII.GetString(received.GetBuffer(), 0, (int) received.Length);
      }
    }
  }
}
