// Starts the RoboHelp Server stand-in (see RoboHelpServer.cs): RoboHelpServer.exe <port> <help root folder>
using System;

namespace RoboHelpServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: RoboHelpServer <port> <help root folder>");
                return 1;
            }
            using (new RoboHelpServer("http://127.0.0.1:" + int.Parse(args[0]) + "/", args[1]))
            {
                Console.WriteLine("RoboHelp Server stand-in on 127.0.0.1:" + args[0] + ", press Enter to stop");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
