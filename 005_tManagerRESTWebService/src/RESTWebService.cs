/*
 * Receives and produces transaction records as XML over two HTTP operations and echoes what it
 * sees to the console. A POST to /Transaction takes an XML document and prints the known fields
 * found under /WSParams/params, or the whole document if that path is absent, then returns the
 * same document. A GET to /Data/{query} logs the query and builds a fixed WSParams/params document
 * with sample values. Both operations share the static transactionCount, which numbers each
 * request in the log.
 */
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace tManagerRESTWebService
{
    [ServiceContract]
    public class RESTWebService
    {
        /// <summary>
        /// Static so the count is shared by every service instance instead of starting over with
        /// each one.
        /// </summary>
        static int transactionCount = 0;

        /// <summary>
        /// XmlSerializerFormat serializes the XmlDocument parameter and result with XmlSerializer,
        /// and the Bare body style means the request body is the document itself, with no wrapper
        /// element.
        /// </summary>
        [XmlSerializerFormat]
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/Transaction",
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml)]
        public XmlDocument TransactionData(XmlDocument xmlData) 
        {
            // Pre-incremented, so the first request logs as # 1.
            ++transactionCount;
            Console.WriteLine();
            Console.WriteLine(String.Format("Transaction Data Received # {0}", transactionCount));

            XmlElement rootNode = xmlData.DocumentElement;

            // The XPath is absolute, so it matches only when the root is WSParams with a params
            // child; for any other shape paramsNode is null and the else branch prints the raw
            // XML.
            XmlElement paramsNode = (XmlElement)rootNode.SelectSingleNode("/WSParams/params");

            if (paramsNode != null)
            {
                // Each field is looked up by name under params, and a missing one is skipped, so a
                // partial record still logs the fields it has.
                XmlElement serialNumNode = (XmlElement)paramsNode.SelectSingleNode("serialNum");
                if (serialNumNode != null)
                {
                    Console.WriteLine("Serial Number = " + serialNumNode.InnerText);
                }

                XmlElement bundleNumNode = (XmlElement)paramsNode.SelectSingleNode("bundleNum");
                if (bundleNumNode != null)
                {
                    Console.WriteLine("Bundle Number = " + bundleNumNode.InnerText);
                }

                XmlElement modelNumNode = (XmlElement)paramsNode.SelectSingleNode("modelNum");
                if (modelNumNode != null)
                {
                    Console.WriteLine("Model Number = " + modelNumNode.InnerText);
                }

                XmlElement lineIDNode = (XmlElement)paramsNode.SelectSingleNode("lineID");
                if (lineIDNode != null)
                {
                    Console.WriteLine("Line ID = " + lineIDNode.InnerText);
                }

                XmlElement stationIDNode = (XmlElement)paramsNode.SelectSingleNode("stationID");
                if (stationIDNode != null)
                {
                    Console.WriteLine("Station ID = " + stationIDNode.InnerText);
                }

                XmlElement launchTimeNode = (XmlElement)paramsNode.SelectSingleNode("launchTime");
                if (launchTimeNode != null)
                {
                    Console.WriteLine("Launch Time = " + launchTimeNode.InnerText);
                }
            }
            else
            {
                Console.WriteLine("XML = " + xmlData.OuterXml);
            }
            // The request document is sent back unchanged as the response.
            return xmlData;
        }

        /// <summary>
        /// The path segment after /Data/ binds to query, so GET .../Data/abc gives query "abc".
        /// </summary>
        [XmlSerializerFormat]
        [WebGet(UriTemplate = "/Data/{query}")]
        [OperationContract]
        public XmlDocument GetTransactionData(string query)
        {
            ++transactionCount;
            Console.WriteLine();
            Console.WriteLine(String.Format("Transaction Data Received # {0}", transactionCount));
            // The query is only logged and does not change the returned document.
            Console.WriteLine("Query = " + query);

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement wsParamsNode = xmlDoc.CreateElement("WSParams");

            // The root is appended first so params and its children nest beneath it, giving the
            // same shape TransactionData parses.
            xmlDoc.AppendChild(wsParamsNode);      // Root element is "WSParams"

            XmlElement paramsNode = xmlDoc.CreateElement("params");
            wsParamsNode.AppendChild(paramsNode);

            // The six fields use the names TransactionData reads, each with a fixed sample value.
            XmlElement node = xmlDoc.CreateElement("serialNum");
            node.InnerText = "12345";
            paramsNode.AppendChild(node);

            node = xmlDoc.CreateElement("bundleNum");
            node.InnerText = "44";
            paramsNode.AppendChild(node);

            node = xmlDoc.CreateElement("modelNum");
            node.InnerText = "100";
            paramsNode.AppendChild(node);

            node = xmlDoc.CreateElement("lineID");
            node.InnerText = "1";
            paramsNode.AppendChild(node);

            node = xmlDoc.CreateElement("stationID");
            node.InnerText = "55";
            paramsNode.AppendChild(node);

            node = xmlDoc.CreateElement("launchTime");
            node.InnerText = "8:00 AM";
            paramsNode.AppendChild(node);

            return xmlDoc;
        }
    }
}
