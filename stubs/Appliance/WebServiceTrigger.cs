// Stand-in for the appliance's web-service trigger (WS adapter): SOAP 1.1 at /sellelin.tmanager/WebService,
// operation SendTriggerData(strTriggerPath, xml) -> int. Answers 0, or BadTriggerPath when the path is not of the
// form \Project\Adapter\Trigger, or BadXml when the xml text is not well-formed; anything else gets a SOAP fault.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ApplianceStandIn
{
	static class WebServiceTrigger
	{
		public const int Success = 0;
		public const int BadTriggerPath = 1;
		public const int BadXml = 2;

		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string ServiceNs = "http://sellelin.tmanager";
		const string Action = "http://sellelin.tmanager/tManagerWebService/SendTriggerData";

		// args: <address> <port>
		public static int Run(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: Appliance.exe ws-trigger <address> <port>");
				return 2;
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://" + args[0] + ":" + args[1] + "/sellelin.tmanager/WebService/");
			listener.Start();
			Console.WriteLine("ws-trigger listening on http://" + args[0] + ":" + args[1] + "/sellelin.tmanager/WebService");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Serve(context);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}

		static void Serve(HttpListenerContext context)
		{
			string soapAction = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
			XmlDocument envelope = new XmlDocument();
			XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soap", SoapNs);
			ns.AddNamespace("t", ServiceNs);
			XmlElement call = null;
			try
			{
				envelope.Load(context.Request.InputStream);
				call = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/t:SendTriggerData", ns);
			}
			catch (XmlException e)
			{
				Console.WriteLine("request is not XML: " + e.Message);
			}
			if (context.Request.HttpMethod != "POST" || soapAction != Action || call == null)
			{
				Answer(context, 500, "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown operation " + Escape(soapAction) + "</faultstring></soap:Fault>");
				return;
			}

			string path = Text(call.SelectSingleNode("t:strTriggerPath", ns));
			string xml = Text(call.SelectSingleNode("t:xml", ns));
			int result = Success;
			if (path == null || !Regex.IsMatch(path, @"^\\[^\\]+\\[^\\]+\\[^\\]+$"))
				result = BadTriggerPath;
			else
			{
				try
				{
					new XmlDocument().LoadXml(xml ?? "");
				}
				catch (XmlException)
				{
					result = BadXml;
				}
			}
			Console.WriteLine("SendTriggerData " + path + ": " + (xml ?? "(no xml)") + " -> " + result);
			Answer(context, 200, "<SendTriggerDataResponse xmlns=\"" + ServiceNs + "\"><SendTriggerDataResult>" + result + "</SendTriggerDataResult></SendTriggerDataResponse>");
		}

		static string Text(XmlNode node)
		{
			return node == null ? null : node.InnerText;
		}

		static string Escape(string s)
		{
			return s.Replace("&", "&amp;").Replace("<", "&lt;");
		}

		static void Answer(HttpListenerContext context, int status, string body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.OutputStream.Close();
		}
	}
}
