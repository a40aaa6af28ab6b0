using System;
using System.Net;
using System.Net.Sockets;
using Utils;

namespace TCPTwoWayExample
{
    class TCPTwoWayExample
    {
        static Socket serverSocket;
        /// <summary>
        ///The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            int listenPort;
            if (args.Length == 1)
            {
                // Text that is not a number is reported and ends the program.
                if (!int.TryParse (args [0], out listenPort))
                {
                    Console.WriteLine ("Invalid port");
                    return;
                }
                if (!Listen (listenPort))
                    return;
            } else
            {
                Console.Write("Enter port:");
                string port_s = Console.ReadLine ();
                if (!int.TryParse (port_s, out listenPort))
                {
                    Console.WriteLine ("Invalid port");
                    return;
                }
                if (!Listen (listenPort))
                    return;
            }

            ReceiveMessages ();
        }

        static bool Listen(int listenPort)
        {
            try
            {
                serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ipeEnd = new IPEndPoint (IPAddress.Any, listenPort);
                serverSocket.Bind (ipeEnd);
                // This is the backlog, the number of pending connections the OS may queue while
                // one client is being served.
                serverSocket.Listen (10);
                return true;
            } catch(Exception e)
            {
                Console.WriteLine (e.Message);
                return false;
            }

        }

        static void ReceiveMessages()
        {
            while (true)
            {
                try
                {
                    Console.WriteLine ("Listening for connection...");
                    // Wait for a connection request from a Client
                    Socket client = serverSocket.Accept ();
                    Console.WriteLine ("Connection received from " + client.RemoteEndPoint.ToString());
                    // A connection request was received -- now read from the 
                    // socket the send receive the message and display the message
                    while (true) // read messages until the client closes connection
                    {
                        // Each message is framed as a uint header followed by a string, and the
                        // reply uses the same framing. The header value has to match what the
                        // client writes, or every message counts as missing its header.
                        uint magic = Utils.Util.ReadUint (client);
                        if (magic != Utils.Util.MAGIC_NUM) {
                            Console.WriteLine ("Message missing header.  Closing connection");
                            // This closes this client only, and the outer loop goes back to
                            // Accept for the next client.
                            client.Close ();
                            break;
                        }
                        string message_s = Utils.Util.ReadString (client);
                        Console.WriteLine ("Received message \"" + message_s + "\", sending back");
                        Utils.Util.WriteUint (client, Utils.Util.MAGIC_NUM);
                        Utils.Util.WriteString (client, message_s);

                    }



                } catch(Exception e)
                {
                    // Any exception inside the loop, such as a client disconnecting, is printed
                    // here, and the outer loop then goes back to Accept for the next client.
                    Console.WriteLine (e.Message);
                }
            }
        }
    }
}
