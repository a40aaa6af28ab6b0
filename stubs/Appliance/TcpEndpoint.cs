// Stand-in for the appliance's TCP endpoint (TCP adapter, SendHeader on, two-way): connects to the customer's
// server, sends framed messages and reads each framed reply, which must be the same text (an echo).
// Exit code 0 when every reply matched, 1 otherwise.
using System;
using System.Net;
using System.Net.Sockets;

namespace ApplianceStandIn
{
	static class TcpEndpoint
	{
		// args: <address> <port> [count]
		public static int Run(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Appliance.exe tcp-endpoint <address> <port> [count]");
				return 2;
			}
			int count = args.Length > 2 ? int.Parse(args[2]) : 3;
			int failures = 0;
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Parse(args[0]), int.Parse(args[1]));
				NetworkStream stream = client.GetStream();
				for (int i = 0; i < count; i++)
				{
					string sent = "<endpointData><messageId>" + i + "</messageId><sentAt>" + DateTime.Now.ToString("o") + "</sentAt></endpointData>";
					Framing.WriteUint(stream, Framing.Magic);
					Framing.WriteText(stream, sent);

					uint magic = Framing.ReadUint(stream);
					string reply = magic == Framing.Magic ? Framing.ReadText(stream) : null;
					if (reply == sent)
						Console.WriteLine("message " + i + ": reply matches");
					else
					{
						Console.WriteLine("message " + i + ": reply differs (header " + magic + ")");
						failures++;
						if (magic != Framing.Magic)
							break;
					}
				}
			}
			return failures == 0 ? 0 : 1;
		}
	}
}
