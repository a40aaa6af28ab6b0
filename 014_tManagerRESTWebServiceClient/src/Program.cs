using System;
using System.IO;
using System.ServiceModel;
using System.Net;
using System.ServiceModel.Web;
using System.Xml;
using System.Text;
namespace tManagerRESTWebServiceClient
{
    class Program
    {
        /// <summary>
        /// This sample code attempts to use the RESTful Web Service to trigger a tManager transaction.
        /// 
        /// It can be run by setting tManagerRESTWebServiceClient project as a StartUp Project.
        /// </summary>
        static void Main(string[] args)
        {

            // Step 1: Gather the necessary parameters for accessing the tManager RESTful WCF service

            // Sample xml request (for reference only)
            // <WSParams>
            // <params>
            //   <serialNum>serial_123</serialNum>
            //	   <bundleNum>bundle num 4</bundleNum>
            //	   <modelNum>model_789</modelNum>
            //	   <lineID>3</lineID>
            //	   <stationID>12</stationID>
            //	   <launchTime>Fri, 14 Feb 2014 17:35:19</launchTime>
            // </params>
            // </WSParams>

            Console.Write("tManager Address: ");
            String address = Console.ReadLine();

            Console.Write("tManager REST Web Service Port: ");
            String port = Console.ReadLine();

            Console.Write("tManager REST Web Service Trigger Password: ");
            String password = Console.ReadLine();

            Console.Write("tManager REST Web Service Trigger Project: ");
            String project = Console.ReadLine();

            Console.Write("tManager REST Web Service Trigger Adapter: ");
            String adapter = Console.ReadLine();

            Console.Write("tManager REST Web Service Trigger Name: ");
            String trigger = Console.ReadLine();

            // Step 2: Define WebChannelFactory, set the URI and create an instance of a service channel
            string uri = "http://" + address + ":" + port + "/tmanager";
            // The URI is built from raw console input, so an empty or malformed address or port
            // makes the Uri constructor throw here, before any data is gathered and outside the
            // try block below.
            // The binding is given: Mono's WebChannelFactory(Uri) looks for a client endpoint in the config file.
            WebChannelFactory<IRESTWebService> channelFactory = new WebChannelFactory<IRESTWebService>(new WebHttpBinding(), new Uri(uri));
            channelFactory.Endpoint.Behaviors.Add(new XmlSerializerWebHttpBehavior());
            IRESTWebService channel = channelFactory.CreateChannel();

            bool done = false;
            while (!done)
            {
                // Step 3: Retrieve data to send to tManager
                XmlDocument xmlData = GetData();

                Console.WriteLine("");
                Console.WriteLine("Sending data...");
                Console.WriteLine("");

                // Step 4: Send values to tManager to start a transaction
                int result = 0;
                try
                {
                    // The four trigger values travel in the URI path per the UriTemplate, and only
                    // the XML document goes in the POST body; a zero result means success,
                    // anything else is reported as an error code.
                    result = channel.TriggerTransaction(password, project, adapter, trigger, xmlData);
                    if (result == 0)
                    { 
                        Console.WriteLine("Success!");
                    }

                    else
                    {
                        Console.WriteLine(string.Format("Error: result = {0}", result));
                    }
                }
                catch (Exception e)
                {
                    // Catching here keeps one failed send from ending the loop, so the same
                    // channel is reused for the next attempt.
                    Console.WriteLine("Error: " + e.Message);
                }

                // In case you want to experiment with sending more data
                Console.WriteLine();
                Console.Write("Would you like to send more data?");
                ConsoleKeyInfo key = Console.ReadKey();
                // Any key other than y or Y ends the loop, including Enter.
                if (key.KeyChar != 'y' && key.KeyChar != 'Y')
                {
                    done = true;
                }
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
            }
        }


        static XmlDocument GetData()
        {
            // In a real .NET CLR client, this method would return the actual data being passed to tManager
            // Here it just prompts the user to enter the data, and creates an xml string that it returns

            Console.Write("Serial Number: ");
            String serial = Console.ReadLine();

            Console.Write("Bundle Number: ");
            String bundle = Console.ReadLine();

            Console.Write("Model Number: ");
            String model = Console.ReadLine();

            Console.Write("LineID: ");
            String line = Console.ReadLine();

            Console.Write("Station ID: ");
            String station = Console.ReadLine();

            Console.Write("Launch Time: ");
            String launchTime = Console.ReadLine();

            // The element names and nesting must match the WSParams/params layout that
            // DisplayResponse reads back with XPath; renaming one here means renaming it there
            // too.
            var xmlDoc = new XmlDocument();
            var elem = xmlDoc.CreateElement("WSParams");
            xmlDoc.AppendChild(elem);

            var dataElem = xmlDoc.CreateElement("params");
            elem.AppendChild(dataElem);

            var subElem = xmlDoc.CreateElement("serialNum");
            // InnerText escapes characters such as < and &, so free-form input cannot break the
            // document structure. Empty input yields an empty element rather than a missing one.
            subElem.InnerText = serial;
            dataElem.AppendChild(subElem);

            subElem = xmlDoc.CreateElement("bundleNum");
            subElem.InnerText = bundle;
            dataElem.AppendChild(subElem);

            subElem = xmlDoc.CreateElement("modelNum");
            subElem.InnerText = model;
            dataElem.AppendChild(subElem);

            subElem = xmlDoc.CreateElement("lineID");
            subElem.InnerText = line;
            dataElem.AppendChild(subElem);

            subElem = xmlDoc.CreateElement("stationID");
            subElem.InnerText = station;
            dataElem.AppendChild(subElem);

            subElem = xmlDoc.CreateElement("launchTime");
            subElem.InnerText = launchTime;
            dataElem.AppendChild(subElem);

            return xmlDoc;
        }
        
        /// <summary>
        /// Returns 0 after printing the known fields, or -2 with the parse error in errMsg when the
        /// string is not well-formed XML.
        /// </summary>
        static int DisplayResponse(String xmlData, out String errMsg)
        {
            // Parse xml string into .NET CLR XmlDocument/XmlElement objects
            var xmlDoc = new XmlDocument();
            // A null resolver stops Load from fetching external entities or DTDs named in the
            // received text.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(new System.IO.StringReader(xmlData));
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return -2;
            }

            XmlElement root = xmlDoc.DocumentElement;
            // The absolute path means the fields are printed only when the root is WSParams with a
            // params child; any other shape falls through to printing the raw string.
            XmlElement rootParams = (XmlElement) root.SelectSingleNode("/WSParams/params");

            if (rootParams != null)
            {
                XmlElement serialElem = (XmlElement) rootParams.SelectSingleNode("serialNum");
                // Each field is optional; a missing element is silently skipped rather than
                // treated as an error.
                if (serialElem != null)
                    Console.WriteLine("Serial Number = " + serialElem.InnerText);

                XmlElement bundleElem = (XmlElement) rootParams.SelectSingleNode("bundleNum");
                if (bundleElem != null)
                    Console.WriteLine("Bundle Number = " + bundleElem.InnerText);

                XmlElement modelElem = (XmlElement) rootParams.SelectSingleNode("modelNum");
                if (modelElem != null)
                    Console.WriteLine("Model Number = " + modelElem.InnerText);

                XmlElement lineElem = (XmlElement) rootParams.SelectSingleNode("lineID");
                if (lineElem != null)
                    Console.WriteLine("Line ID = " + lineElem.InnerText);

                XmlElement stationElem = (XmlElement) rootParams.SelectSingleNode("stationID");
                if (stationElem != null)
                    Console.WriteLine("Station ID = " + stationElem.InnerText);

                XmlElement launchTimeElem = (XmlElement) rootParams.SelectSingleNode("launchTime");
                if (launchTimeElem != null)
                    Console.WriteLine("Launch Time = " + launchTimeElem.InnerText);
            }

            // If no xml element parameters where parsed, then nothing knows how to parse the XML, just
            // print it out and let the user try to decipher the raw data, they wouldn't know the parameter
            // names anway
            else
            {
                Console.WriteLine("XML = " + xmlData);
            }

            errMsg = "";
            return 0;
        }

        /// <summary>
        /// This function just serves to show an alternate method for invoking the 
        /// tManager REST Web Service. This is not really the recommended approach, it 
        /// is better to use the web services framework like the rest of the examples in 
        /// these sample applications. However, in case this style is preferred, an 
        /// alternate method is shown here.
        /// </summary>
        static void UseAlternateMethod(String strAddress, String strPort)
        {
            bool done = false;
            while (!done)
            {
                // Note that instead of using the WebChannelFactory<> class, we will create an 
                // HttpWebRequest instance.
                Console.WriteLine("Sending data...");

                // This path differs from the UriTemplate used by the channel and carries no
                // password, project, adapter or trigger values.
                HttpWebRequest req = (HttpWebRequest) WebRequest.Create("http://" + strAddress + ":" + strPort + "/sellelin.tmanager.customer/Transaction");
                req.Method = "POST";
                req.ContentType = "application/xml";

                // The inner XML is entity-escaped inside a DataContract string element, so the
                // body is a serialized string holding the markup, not raw XML.
                string xml = "<string xmlns=\"http://schemas.microsoft.com/2003/10/Serialization/\">&lt;WSParams&gt;" +
                    "&lt;/WSParams&gt;</string>";
                byte[] data = Encoding.UTF8.GetBytes(xml);
                // The request stream must be written before GetResponse is called; it is not
                // closed explicitly here.
                req.GetRequestStream().Write(data, 0, data.Length);

                // Now it is all set up, let's send the request off with a post
                string strResponse = "";
                try
                {
                    // Any failure, including an HTTP error status, leaves strResponse empty, so an
                    // empty Response line is the only sign that the call failed.
                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    using (Stream strm = resp.GetResponseStream())
                    using (StreamReader reader = new StreamReader(strm))
                    {
                        strResponse = reader.ReadToEnd();
                    }
                }
                catch (WebException ex)
                {
                    // An HTTP error status still carries a response that holds the connection.
                    if (ex.Response != null)
                        ex.Response.Close();
                }
                catch (Exception)
                {
                    // Swallow exception, not so important
                }

                Console.WriteLine("Response: " + strResponse);

                // In case you want to experiment with sending more data
                Console.WriteLine();
                Console.Write("Would you like to send more data?");
                ConsoleKeyInfo key = Console.ReadKey();
                if (key.KeyChar != 'y' && key.KeyChar != 'Y')
                {
                    done = true;
                }
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
            }
        }
    }
}
