/*
 * Sends an XML-like text message over UDP once a second to an address and port taken from the
 * command line or typed at the console. Connect sets the shared socket and endpoint, which
 * SendMessage then uses, so Connect must succeed first. Each datagram carries a magic number, the
 * body length and the ASCII body.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Utils;
using System.Text;

namespace UDPSendExample {
    class UDPSendExample {

        /// <summary>
        /// Set by Connect and read by SendMessage for every datagram.
        /// </summary>
        static Socket sendSocket;
        static EndPoint sendEndPoint;

        static void Main(string[] args) {

            // Exactly two arguments are taken as address and port; any other count falls back to
            // prompting.
            if (args.Length == 2) {
                if (!Connect(args[0], args[1])) {
                    return;
                }
            } else {
                Console.Write("Enter IP address:");
                string addr = Console.ReadLine();
                Console.Write("Enter port:");
                string port = Console.ReadLine();
                if (!Connect(addr, port)) {
                    return;
                }
            }

            Console.WriteLine("Press Ctrl-C to exit");
            int messageId = 0;

            try {
                // Runs until a send throws or the process is stopped; messageId goes up by one per
                // message.
                while (true) {
                    string content =
                        "<tcpMessage>\n" +
                        "  <tcpMessageHeader>\n    <messageId>" +
                        (messageId++) +
                        "</messageId>\n" +
                        "    <messageSource>a source</messageSource>\n" +
                        "    <messageDest>a dest</messageDest>\n" +
                        "  </tcpMessageHeader>\n" +
                        "  <tcpMessageBody>the body" +
                        "</tcpMessageBody>\n" +
                        "</tcpMessage>";
                    SendMessage(content);
                    Thread.Sleep(1000); // wait 1 second
                }
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        static bool Connect(String addr, String port) {
            try {
                sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // A bad address or port makes Parse throw, so Connect prints the error and returns
                // false.
                sendEndPoint = new IPEndPoint(IPAddress.Parse(addr), Int32.Parse(port));
                return true;
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        static void SendMessage(string body) { 
            
            Console.WriteLine("Sending message \"" + body + "\"");

            // ASCII gives one byte per character, so a 200-character body needs 208 bytes.
            byte[] buf = new byte[body.Length + 8]; // 4 byte magic, 4 byte message length
            int offset = 0;

            // append header
            Util.AppendUint(buf, Util.MAGIC_NUM, ref offset);

            // append length
            Util.AppendUint(buf, (uint)body.Length, ref offset);

            // append body, offset just incremented by AppendUint
            ASCIIEncoding.ASCII.GetBytes(body, 0, body.Length, buf, offset);

            // The whole buffer goes out as a single datagram to the stored endpoint.
            sendSocket.SendTo(buf, sendEndPoint);
        }
    }
}
