/*
 * Runs a console client that asks once for a server address, port and trigger path, then loops: it
 * reads six text fields, packs them into an XML string and sends that string with the path through
 * the SendTriggerData SOAP call. A returned code of 0 prints Success, and any other code or a
 * thrown exception prints an error. The loop repeats only when the user answers y or Y.
 */
using System;
using System.Xml;
using System.IO;

namespace tManagerWebServiceClient
{
    class Program
    {
        static void Main(string[] args)
        {
            //get address
            Console.Write("tManager Address: ");
            String address = Console.ReadLine();
            Console.Write("tManager Web Service Port: ");
            String port = Console.ReadLine();
            //get path
            Console.WriteLine("tManager Web Service Trigger Path");
            Console.Write("(\\<ProjectName>\\<AdapterName>\\<TriggerName>): ");
            String path = Console.ReadLine();

            //setup input/output loop
            Boolean done = false;
            while (!done)
            {
                //get strm info
                Console.Write("Serial Number: ");
                String strS = Console.ReadLine();
                Console.Write("Bundle Number: ");
                String strBundle = Console.ReadLine();
                Console.Write("Model Number: ");
                String strM = Console.ReadLine();
                Console.Write("LineID: ");
                String strLine = Console.ReadLine();
                Console.Write("Station ID: ");
                String strStation = Console.ReadLine();
                Console.Write("Launch Time: ");
                String strStart = Console.ReadLine();
                //place info into XmlDocument container
                XmlDocument doc = new XmlDocument();
                // Builds
                // <WSParams><params><serialNum>…</serialNum>…<launchTime>…</launchTime></params></WSParams>,
                // with the child elements in the same order as the prompts; setting InnerText
                // escapes characters such as & so any typed text stays well-formed XML.
                XmlElement root = doc.CreateElement("WSParams");
                doc.AppendChild(root);
                XmlElement children = doc.CreateElement("params");
                root.AppendChild(children);
                XmlElement child = doc.CreateElement("serialNum");
                child.InnerText = strS;
                children.AppendChild(child);
                child = doc.CreateElement("bundleNum");
                child.InnerText = strBundle;
                children.AppendChild(child);
                child = doc.CreateElement("modelNum");
                child.InnerText = strM;
                children.AppendChild(child);
                child = doc.CreateElement("lineID");
                child.InnerText = strLine;
                children.AppendChild(child);
                child = doc.CreateElement("stationID");
                child.InnerText = strStation;
                children.AppendChild(child);
                child = doc.CreateElement("launchTime");
                child.InnerText = strStart;
                children.AppendChild(child);

                //Convert XmlDocument to xml string
                StringWriter strWriter = new StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
                // The document has no declaration node, so the resulting string begins directly
                // with <WSParams>.
                doc.WriteTo(xmlWriter);
                String strXml = strWriter.ToString();

                //output message
                Console.WriteLine();
                Console.WriteLine("...");
                Console.WriteLine("Sending data to tManager Web Service...");
                Console.WriteLine("...");
                Console.WriteLine();

                //setup up web service, connect and call method
                tManagerWebService client = new tManagerWebService();
                client.Url = "http://" + address + ":" + port + "/sellelin.tmanager/WebService";
                String strResult;
                int iResult;
                Boolean bInt;
                try
                {
                    // Only the integer code decides the outcome, e.g. 3 prints "Error: 3"; the
                    // specified flag returned with it is not consulted.
                    client.SendTriggerData(path, strXml, out iResult, out bInt);
                    if (iResult == 0)
                        strResult = "Success";
                    else
                        strResult = String.Format("Error: {0}", iResult);
                }
                catch (Exception e)
                {
                    // Network failures, SOAP faults and bad URLs all land here, and the loop still
                    // goes on to offer another send rather than exiting.
                    strResult = "Error: " + e.Message;
                }

                //output result and ask to keep sending more
                Console.WriteLine(strResult);
                Console.WriteLine();
                Console.WriteLine();
                Console.Write("Would you like to send more data?");
                ConsoleKeyInfo res = Console.ReadKey();
                // Any key other than 'y' or 'Y' ends the program after this send.
                if (res.KeyChar != 'y' && res.KeyChar != 'Y')
                    done = true;
                // Moves output onto a new line after the echoed key press.
                Console.WriteLine();

            }
        }
    }
}
