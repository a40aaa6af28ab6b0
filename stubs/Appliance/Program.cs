// Stand-in for the valreNo appliance (the host the PC programs talk to; its runtime is not part of this code).
// One program, one mode per run: `mono Appliance.exe <mode> <address> <port> [...]`. Each mode lives in its own
// file with a static `int Run(string[] args)` that gets the arguments after the mode name.
using System;
using System.Linq;

namespace ApplianceStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: Appliance.exe <mode> <address> <port> [...]  (modes: see README, Stand-ins)");
				return 2;
			}
			string[] rest = args.Skip(1).ToArray();
			switch (args[0])
			{
				// one line per mode:
				case "tcp-trigger":  return TcpTrigger.Run(rest);
				case "tcp-endpoint": return TcpEndpoint.Run(rest);
				case "ws-trigger":   return WebServiceTrigger.Run(rest);
				case "rest-trigger": return RestTrigger.Run(rest);
				case "command":      return CommandChannel.Run(rest);
				default:
					Console.Error.WriteLine("unknown mode: " + args[0]);
					return 2;
			}
		}
	}
}
