// Stand-in for the appliance's TCP/UDP adapter framing: uint32 big-endian magic 408715741, uint32 big-endian
// length, ASCII text. Written on its own (not with 023's Util) so that both ends are checked against each other.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ApplianceStandIn
{
	static class Framing
	{
		public const uint Magic = 408715741;

		public static uint ReadUint(Stream s)
		{
			byte[] b = ReadBytes(s, 4);
			return (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0));
		}

		public static byte[] ReadBytes(Stream s, int count)
		{
			byte[] b = new byte[count];
			int got = 0;
			while (got < count)
			{
				int n = s.Read(b, got, count - got);
				if (n == 0)
					throw new EndOfStreamException("connection closed");
				got += n;
			}
			return b;
		}

		public static string ReadText(Stream s)
		{
			uint length = ReadUint(s);
			return Encoding.ASCII.GetString(ReadBytes(s, (int)length));
		}

		public static void WriteUint(Stream s, uint value)
		{
			s.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)value)), 0, 4);
		}

		public static void WriteText(Stream s, string text)
		{
			byte[] body = Encoding.ASCII.GetBytes(text);
			WriteUint(s, (uint)body.Length);
			s.Write(body, 0, body.Length);
		}
	}
}
