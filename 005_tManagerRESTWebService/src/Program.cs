/*
 * Hosts the RESTWebService class as a WCF web HTTP service on localhost, at a port and base path
 * typed at the console, and runs it until a key is pressed. Main builds the base address, then
 * adds metadata publishing, a WebHttpBinding endpoint at that address and an XML-default web
 * behavior, all before Open so the host starts with them.
 */
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Xml;

namespace tManagerRESTWebService
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Write("REST Web Service Port: ");
            string portStr = Console.ReadLine();

            Console.Write("REST Web Service Base Namespace (e.g. tmanager):");
            String baseNamespace = Console.ReadLine();
            Console.WriteLine("Complete Namespace for tManager enpoint = " + baseNamespace + "/Transaction");

            Type type = typeof(RESTWebService);
            string uri = "http://localhost:" + portStr + "/" + baseNamespace;

            //Create service element
            ServiceHost serviceHost = new ServiceHost(type, new Uri(uri));

            ServiceMetadataBehavior metaDataBehavior = new ServiceMetadataBehavior();
            // Lets clients fetch the service metadata with an HTTP GET on the base address.
            metaDataBehavior.HttpGetEnabled = true;
            serviceHost.Description.Behaviors.Add(metaDataBehavior);

            // Add service endpoint element to service element  
            ServiceEndpoint endPoint = serviceHost.AddServiceEndpoint(type, new WebHttpBinding(), "");
            endPoint.Binding.Namespace = "http://" + baseNamespace;

            // Add WebHttpBehavior to the endpoint  
            WebHttpBehavior httpBehavior = new XmlSerializerWebHttpBehavior();
            // Operations that do not set their own ResponseFormat answer in XML.
            httpBehavior.DefaultOutgoingResponseFormat = WebMessageFormat.Xml;
            endPoint.Behaviors.Add(httpBehavior);
    

            serviceHost.Open();

            Console.WriteLine("Press any key to shutdown the REST web service.");
            // Main blocks here, so requests are served only until a key is read and Close shuts
            // the host down.
            Console.ReadKey();
            serviceHost.Close(); 
        }
    }
}
