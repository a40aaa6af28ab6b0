// Stand-in for the appliance's TCP trigger (TCP adapter, ExpectHeader on): reads each framed message and answers
// one uint32 status, 0 for a good frame, BadHeader when the frame does not start with the magic number
// (the stream is then out of step, so the connection is closed).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ApplianceStandIn
{
	static class TcpTrigger
	{
		public const uint Success = 0;
		public const uint BadHeader = 1;

		// args: <address> <port>   (port 0: any free port; the port in use is printed)
		public static int Run(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: Appliance.exe tcp-trigger <address> <port>");
				return 2;
			}
			TcpListener listener = new TcpListener(IPAddress.Parse(args[0]), int.Parse(args[1]));
			listener.Start();
			Console.WriteLine("tcp-trigger listening on " + listener.LocalEndpoint);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(() => Serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		static void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					while (true)
					{
						uint magic = Framing.ReadUint(stream);
						if (magic != Framing.Magic)
						{
							Console.WriteLine("header " + magic + " is not " + Framing.Magic + ": answering " + BadHeader + " and closing");
							Framing.WriteUint(stream, BadHeader);
							return;
						}
						string text = Framing.ReadText(stream);
						Console.WriteLine("trigger data of " + text.Length + " chars: answering " + Success);
						Framing.WriteUint(stream, Success);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}
	}
}
