/*
 * A UDP echo server reads a port from the single command-line argument or a console prompt, binds
 * a UDP socket on every IPv4 interface, then loops forever. Each datagram framed as a 4-byte magic
 * number, a 4-byte length and ASCII text is printed and sent back. Listen stores the socket and
 * endpoint in static fields that ReceiveMessages relies on, so Listen must succeed first.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Utils;

namespace UDPTwoWayExample
{
    class UDPTwoWayExample
    {
        /// <summary>
        /// Set by Listen and used by ReceiveMessages for both receiving and replying.
        /// </summary>
        private static Socket receiveSocket;
        private static EndPoint bindEndPoint;

        /// <summary>
        /// Any argument count other than one, including two or more, falls through to the prompt. A
        /// parse or bind failure returns before the receive loop.
        /// </summary>
        static void Main( string[] args )
        {
            // try to get the port from the command line
            if ( args.Length == 1 )
            {
                int listenPort;
                // TryParse accepts values outside 0–65535; the IPEndPoint constructor in Listen
                // throws on these, and Listen prints the message and returns false.
                if ( !int.TryParse( args[ 0 ], out listenPort ) )
                {
                    Console.WriteLine( "Invalid port" );
                    return;
                }
                if ( !Listen( listenPort ) )
                {
                    return;
                }
            }
            // ok, then just ask the user for a port
            else
            {
                Console.Write( "Enter port:" );
                string port = Console.ReadLine();
                int listenPort;
                if ( !int.TryParse( port, out listenPort ) )
                {
                    Console.WriteLine( "Invalid port" );
                    return;
                }
                if(! Listen( listenPort ) )
                {
                    return;
                }
            }
            ReceiveMessages();
        }
        // Open a socket to listen for messages on a specified port
        private static bool Listen( int listenPort )
        {
            try
            {
                receiveSocket = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                bindEndPoint = new IPEndPoint( IPAddress.Any, listenPort );
                receiveSocket.Bind( bindEndPoint );
                Console.WriteLine( "Listening for messages on port " + listenPort + "..." );
            }
            catch ( Exception ex )
            {
                Console.WriteLine( ex.Message );
                return false;
            }
            return true;
        }
        // listen for messages, send them back when they arrive
        private static void ReceiveMessages()
        {
            // 65536 bytes exceeds the largest UDP payload, so any datagram fits. The buffer is
            // allocated once and reused.
            byte[] receivedBytes = new byte[ 65536 ];
            while ( true )
            {
                try
                {
                    // ReceiveFrom needs an endpoint of the socket's address family; it overwrites
                    // this copy with the sender's address.
                    EndPoint remoteEP = bindEndPoint;
                    int receivedSize = receiveSocket.ReceiveFrom( receivedBytes, ref remoteEP );
                    // Datagrams shorter than four bytes count as header 0, so they are skipped
                    // like any other message without the header; the next datagram is served.
                    uint header = receivedSize >= 4 ? Util.Uint32FromBytes( receivedBytes, 0 ) : 0;
                    if ( header != Util.MAGIC_NUM )
                    {
                        Console.WriteLine( "Message missing header.  Closing connection" );
                        continue;
                    }
                    if ( receivedSize < 8 )
                    {
                        Console.WriteLine( "Message too short" );
                        continue;
                    }
                    uint declaredLength = Util.Uint32FromBytes( receivedBytes, 4 );
                    // The unsigned comparison keeps huge declared lengths from turning negative.
                    // For example, 12 bytes received leaves 4 text bytes, so a declared 5 is
                    // rejected.
                    if ( declaredLength > ( uint ) ( receivedSize - 8 ) )
                    {
                        Console.WriteLine( "Message length exceeds received data" );
                        continue;
                    }
                    int msgLength = ( int ) declaredLength;
                    string msgString = Encoding.ASCII.GetString( receivedBytes, 8, msgLength );
                    Console.WriteLine( "Received message \"" + msgString + "\", sending back" );
                    // The whole datagram is echoed to its sender, including the header and any
                    // bytes past the declared length.
                    receiveSocket.SendTo( receivedBytes, receivedSize, SocketFlags.None, remoteEP );
                }
                catch ( Exception ex )
                {
                    // An error only skips this datagram; the loop never ends.
                    Console.WriteLine( ex.Message );
                }
            }
        }
    }
}
