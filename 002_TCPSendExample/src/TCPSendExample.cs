/*
 * Connects a TCP socket to an IPv4 address and port, taken from two command-line arguments or else
 * prompted for, then sends a numbered XML message every second until an exception ends the loop.
 * Each send writes a magic number and the text, then reads back a uint status where zero means
 * success.
 */
namespace TCPSendExample
{
  using System;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;


  using Utils;

  class TCPSendExample
  {
    /// <summary>
    /// Set by Connect and used by SendMessage, so Connect must succeed before any send.
    /// </summary>
    static Socket socket;

    static void Main(string[] args)
    {
      string ip, port;

      // Any argument count other than two falls back to prompting.
      if (args.Length == 2)
      {
	if (!Connect(args[0], args[1]))
	  return;  
      }
      else
      {
	Console.Write("Enter IP address:");
	ip = Console.ReadLine();

	Console.Write("Enter port:");
	port = Console.ReadLine();

	if (!Connect(ip, port))
	  return;
      }

      Console.WriteLine("Press Ctrl-C to exit");

      // Used before incrementing, so message ids run 0, 1, 2 and so on.
      int ID = 0;
      try
      {
	while (true)
	  {
	    string msg = 
	      "<tcpMessage>\n" +
	      "  <tcpMessageHeader>\n" +
	      "    <messageId>" + ID++ + "</messageId>\n" +
	      "    <messageSource>a source</messageSource>\n" +
	      "    <messageDest>a dest</messageDest>\n" +
	      "  </tcpMessageHeader>\n" +
	      "  <tcpMessageBody>the body</tcpMessageBody>\n" +
	      "</tcpMessage>";

	    SendMessage(msg);

	    Thread.Sleep(1000);
	  }
      }
      catch (Exception e)
      {
	Console.WriteLine(e.Message);
      }
    }

    /// <summary>
    /// Prints the error and returns false if parsing or connecting throws; for example, port "abc"
    /// makes int.Parse fail.
    /// </summary>
    static bool Connect(string addr, string port)
    {
      try
      {
	IPEndPoint ep = new IPEndPoint(IPAddress.Parse(addr), int.Parse(port));

	socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
			    ProtocolType.Tcp);

	Console.WriteLine("Connecting to " + addr + "...");

	socket.Connect(ep);

	Console.WriteLine("Connected.");

	return true;
      }
      catch (Exception e)
      {
	Console.WriteLine(e.Message);
	return false;
      }

    }

    static void SendMessage(string body)
    {
      Console.WriteLine("Sending message \"" + body + "\"");

      Util.WriteUint(socket, Util.MAGIC_NUM);
      Util.WriteString(socket, body);

      // A read failure here throws, which ends the send loop in Main.
      uint error = Util.ReadUint(socket);
      if (error == 0)
	Console.WriteLine("SUCCESS");
      else
	Console.WriteLine("*****ERROR " + error);
    }


  }

}
