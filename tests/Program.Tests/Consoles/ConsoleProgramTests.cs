/*
 * The example console programs run as separate mono processes through ConsoleProgram. Each one is
 * paired with Appliance.exe in a listener or endpoint role, with a raw TCP or UDP socket, or with
 * WebClient. Every test first takes a free loopback port. It then waits for a readiness line in
 * the server's output before starting the other side, and judges the result by text that appears
 * in the output or by the exit code. The output is passed as the assertion message, so a failure
 * shows what was printed. Leaving each using block kills any process still running.
 */
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace Program.Tests.Consoles
{
    /// <summary>
    /// Each console program started as the README says, against the appliance stand-in (stubs/Appliance) or its
    /// peer program, on 127.0.0.1.
    /// </summary>
    public class ConsoleProgramTests
    {
        [Fact]
        public void TcpSendPrintsSuccessForTheStatusTheTriggerAnswers()
        {
            // FreePort binds port 0 and then releases it, which yields a loopback port that was
            // unused at that moment.
            int port = ConsoleProgram.FreePort();
            using (ConsoleProgram trigger = new ConsoleProgram("Appliance.exe", "tcp-trigger 127.0.0.1 " + port))
            {
                // Waiting for "listening on" ensures the trigger is bound before the sender
                // connects to it.
                Assert.True(trigger.WaitFor("listening on"), trigger.Output);
                // The count is taken over the whole output, so "SUCCESS" must be printed twice.
                using (ConsoleProgram sender = new ConsoleProgram("TCPSendExample.exe", "127.0.0.1 " + port))
                    Assert.True(sender.WaitFor("SUCCESS", 2), sender.Output);
            }
        }

        [Fact]
        public void TcpTwoWayEchoesFramesAndKeepsServingAfterAWrongHeader()
        {
            int port = ConsoleProgram.FreePort();
            using (ConsoleProgram server = new ConsoleProgram("TCPTwoWayExample.exe", port.ToString()))
            {
                Assert.True(server.WaitFor("Listening for connection"), server.Output);
                // The endpoint has to finish by itself with code 0. Exited waits up to 30 seconds
                // and returns false if that time runs out.
                using (ConsoleProgram endpoint = new ConsoleProgram("Appliance.exe", "tcp-endpoint 127.0.0.1 " + port + " 3"))
                {
                    Assert.True(endpoint.Exited(out int code));
                    Assert.True(code == 0, endpoint.Output);
                }

                // These four raw bytes are written without the framing the server expects. The
                // connection is then closed.
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                    client.GetStream().Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
                Assert.True(server.WaitFor("Message missing header"), server.Output);

                // Only that client is dropped: the next one is served.
                using (ConsoleProgram endpoint = new ConsoleProgram("Appliance.exe", "tcp-endpoint 127.0.0.1 " + port + " 1"))
                {
                    Assert.True(endpoint.Exited(out int code));
                    // The server's output is appended here so that a failure shows both sides of
                    // the exchange.
                    Assert.True(code == 0, endpoint.Output + server.Output);
                }
            }
        }

        [Fact]
        public void UdpSendReachesUdpTwoWayWhichSkipsAWrongHeader()
        {
            int port = ConsoleProgram.FreePort();
            using (ConsoleProgram receiver = new ConsoleProgram("UDPTwoWayExample.exe", port.ToString()))
            {
                Assert.True(receiver.WaitFor("Listening for messages"), receiver.Output);
                using (ConsoleProgram sender = new ConsoleProgram("UDPSendExample.exe", "127.0.0.1 " + port))
                    Assert.True(receiver.WaitFor("<messageId>1</messageId>"), receiver.Output);

                // Eight zero bytes are sent as one datagram that carries no valid header.
                using (UdpClient udp = new UdpClient())
                    udp.Send(new byte[8], 8, "127.0.0.1", port);
                Assert.True(receiver.WaitFor("Message missing header"), receiver.Output);

                // A second sender, together with a count of 2, proves the receiver still handles
                // messages after the bad datagram.
                using (ConsoleProgram sender = new ConsoleProgram("UDPSendExample.exe", "127.0.0.1 " + port))
                    Assert.True(receiver.WaitFor("<messageId>1</messageId>", 2), receiver.Output);
            }
        }

        [Theory]
        [InlineData("UDPTwoWayExample.exe", "port")]
        [InlineData("UDPTwoWayExample.exe", "")]
        [InlineData("TCPTwoWayExample.exe", "port")]
        [InlineData("TCPTwoWayExample.exe", "")]
        public void TwoWayExampleReportsAPortThatIsNoNumber(string exe, string argument)
        {
            using (ConsoleProgram program = new ConsoleProgram(exe, argument))
            {
                // No argument: the program asks for the port.
                if (argument == "")
                    program.Type("port\n", close: true);
                Assert.True(program.Exited(out int code), program.Output);
                // The program must report the bad port and still exit with code 0.
                Assert.True(code == 0 && program.Output.Contains("Invalid port"), program.Output);
            }
        }

        [Theory]
        [InlineData(@"\Project\Adapter\Trigger", "Success")]
        [InlineData(@"Project/Trigger", "Error: 1")]
        public void WebServiceClientSendsTheFieldsAndPrintsTheResult(string triggerPath, string expected)
        {
            int port = ConsoleProgram.FreePort();
            using (ConsoleProgram trigger = new ConsoleProgram("Appliance.exe", "ws-trigger 127.0.0.1 " + port))
            {
                Assert.True(trigger.WaitFor("listening on"), trigger.Output);
                using (ConsoleProgram client = new ConsoleProgram("tManagerWebServiceClient.exe", ""))
                {
                    // One answer is given per prompt: host, port, trigger path, five field values
                    // and the launch time. Closing stdin ends the input. The test expects a
                    // slash-separated path to be answered with "Error: 1".
                    client.Type("127.0.0.1\n" + port + "\n" + triggerPath + "\nS-1\nB-2\nM-3\nL-4\nST-5\n8:00\n", close: true);
                    Assert.True(client.WaitFor(expected), client.Output);
                }
                // The trigger has to print the typed serial and bundle values as XML elements,
                // which proves the fields arrived.
                Assert.True(trigger.WaitFor("<serialNum>S-1</serialNum><bundleNum>B-2</bundleNum>"), trigger.Output);
            }
        }

        [Theory]
        [InlineData("secret", "Success!")]
        [InlineData("guess", "Error: result = 1")]
        public void RestClientPostsTheTransactionAndPrintsTheResult(string password, string expected)
        {
            int port = ConsoleProgram.FreePort();
            // The last argument is the password the trigger accepts. A client that types any other
            // password is expected to print "Error: result = 1".
            using (ConsoleProgram trigger = new ConsoleProgram("Appliance.exe", "rest-trigger 127.0.0.1 " + port + " secret"))
            {
                Assert.True(trigger.WaitFor("listening on"), trigger.Output);
                using (ConsoleProgram client = new ConsoleProgram("tManagerRESTWebServiceClient.exe", ""))
                {
                    client.Type("127.0.0.1\n" + port + "\n" + password + "\nProj\nAdap\nTrig\nS-1\nB-2\nM-3\nL-4\nST-5\n8:00\n", close: true);
                    Assert.True(client.WaitFor(expected), client.Output);
                }
                Assert.True(trigger.WaitFor(@"Proj\Adap\Trig: <WSParams><params><serialNum>S-1</serialNum>"), trigger.Output);
            }
        }

        [Fact]
        public void RestServiceEchoesPostedTransactionsAndAnswersQueries()
        {
            int port = ConsoleProgram.FreePort();
            using (ConsoleProgram service = new ConsoleProgram("tManagerRESTWebService.exe", "", terminal: true))
            {
                // The typed base path "tmanager" becomes the first segment of the URLs below.
                service.Type(port + "\ntmanager\n");
                Assert.True(service.WaitFor("Press any key"), service.Output);

                string posted = "<WSParams><params><serialNum>S-1</serialNum><launchTime>8:00</launchTime></params></WSParams>";
                WebClient web = new WebClient();
                web.Headers[HttpRequestHeader.ContentType] = "application/xml";
                // Both sides go through Xml, so a difference in declaration or surrounding
                // whitespace does not fail the comparison.
                Assert.Equal(posted, Xml(web.UploadString("http://127.0.0.1:" + port + "/tmanager/Transaction", posted)));
                Assert.True(service.WaitFor("Serial Number = S-1"), service.Output);

                // The GET sends "abc" as the query, and the reply must hold serial 12345 whatever
                // the query was.
                Assert.Contains("<serialNum>12345</serialNum>", Xml(new WebClient().DownloadString("http://127.0.0.1:" + port + "/tmanager/Data/abc")));
                Assert.True(service.WaitFor("Query = abc"), service.Output);

                // Any key ends the service, and Exited checks that it actually stops.
                service.Type("x");
                Assert.True(service.Exited(out _), service.Output);
            }
        }

        /// <summary>
        /// The text is reparsed and the root element's OuterXml is returned, which drops the XML
        /// declaration and any whitespace outside the root. Malformed text throws an XmlException,
        /// and that fails the test.
        /// </summary>
        static string Xml(string text)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            return document.DocumentElement.OuterXml;
        }
    }
}
