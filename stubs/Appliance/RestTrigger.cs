// Stand-in for the appliance's REST trigger (RESTWS adapter): POST
// /tmanager/Transaction/Password=..&Project=..&Adapter=..&Trigger=.. with a WSParams XML body; answers an int:
// 0, or WrongPassword (a password was given to the stand-in and differs), MissingTrigger (Project, Adapter or
// Trigger empty), BadBody (body is not a WSParams/params document).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

namespace ApplianceStandIn
{
	static class RestTrigger
	{
		public const int Success = 0;
		public const int WrongPassword = 1;
		public const int MissingTrigger = 2;
		public const int BadBody = 3;

		// args: <address> <port> [password]
		public static int Run(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Appliance.exe rest-trigger <address> <port> [password]");
				return 2;
			}
			string password = args.Length > 2 ? args[2] : null;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://" + args[0] + ":" + args[1] + "/tmanager/Transaction/");
			listener.Start();
			Console.WriteLine("rest-trigger listening on http://" + args[0] + ":" + args[1] + "/tmanager/Transaction");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Serve(context, password);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}

		static void Serve(HttpListenerContext context, string password)
		{
			if (context.Request.HttpMethod != "POST")
			{
				context.Response.StatusCode = 405;
				context.Response.Close();
				return;
			}
			// The last path segment holds Name=value pairs joined by '&'.
			string raw = context.Request.RawUrl;
			string segment = raw.Substring(raw.LastIndexOf('/') + 1);
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in segment.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					values[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}

			int result = Success;
			XmlDocument body = new XmlDocument();
			try
			{
				body.Load(context.Request.InputStream);
			}
			catch (XmlException)
			{
				body = null;
			}
			if (password != null && Value(values, "Password") != password)
				result = WrongPassword;
			else if (Value(values, "Project") == "" || Value(values, "Adapter") == "" || Value(values, "Trigger") == "")
				result = MissingTrigger;
			else if (body == null || body.SelectSingleNode("/WSParams/params") == null)
				result = BadBody;
			Console.WriteLine("Transaction " + Value(values, "Project") + "\\" + Value(values, "Adapter") + "\\" + Value(values, "Trigger")
				+ ": " + (body == null ? "(no XML)" : body.OuterXml) + " -> " + result);

			byte[] bytes = Encoding.UTF8.GetBytes("<int>" + result + "</int>");
			context.Response.ContentType = "application/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.OutputStream.Close();
		}

		static string Value(Dictionary<string, string> values, string name)
		{
			string value;
			return values.TryGetValue(name, out value) ? value : "";
		}
	}
}
