// Stand-in for the RoboHelp Server (Adobe) that 022's RoboEngine.CRoboEngine calls; the server cannot
// be had here. It answers the three calls CRoboEngine makes, over HTTP on the prefix it is given:
//   POST /RoboEngine/RoboEngine.dll?Handler=Default  SOAP RPC/encoded "Search" and "RoboWindow"
//   GET  /robo/bin/robo.dll?mgr=sys&cmd=ver          version check (200 = online)
//   GET  /Robo/Bin/<project>/<topic>                 the help pages RoboWindow's URL points at
// A help project is a folder under the root folder holding .htm/.html topics and, for context
// help, a file context.map with lines "<context id>=<topic path>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace RoboHelpServer
{
    public class RoboHelpServer : IDisposable
    {
        /// <summary>
        /// The version check always answers with this fixed text, where a real server reports its
        /// own version.
        /// </summary>
        public const string Version = "RoboEngine stand-in 1.0";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string ServiceNs = "urn:RoboEngineService";

        readonly HttpListener m_listener = new HttpListener();
        readonly string m_root;
        readonly Thread m_thread;

        /// <param name="prefix">e.g. http://127.0.0.1:8080/</param>
        /// <param name="root">folder holding one sub-folder per help project</param>
        public RoboHelpServer(string prefix, string root)
        {
            m_root = Path.GetFullPath(root);
            m_listener.Prefixes.Add(prefix);
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e) { Console.Error.WriteLine(e); }
                finally { context.Response.Close(); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;

            if (path.Equals("/robo/bin/robo.dll", StringComparison.OrdinalIgnoreCase)
                && request.QueryString["mgr"] == "sys" && request.QueryString["cmd"] == "ver")
                Reply(context.Response, 200, "text/plain", Version);
            else if (path.Equals("/RoboEngine/RoboEngine.dll", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                HandleSoap(context);
            else if (path.StartsWith("/Robo/Bin/", StringComparison.OrdinalIgnoreCase))
                ServeFile(context.Response, Uri.UnescapeDataString(path.Substring("/Robo/Bin/".Length)));
            else
                Reply(context.Response, 404, "text/plain", "Not found");
        }

        void HandleSoap(HttpListenerContext context)
        {
            var doc = new XmlDocument();
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                doc.LoadXml(reader.ReadToEnd());

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", SoapNs);
            var call = doc.SelectSingleNode("/soap:Envelope/soap:Body/*", ns) as XmlElement;
            if (call == null)
            {
                Fault(context.Response, "soap:Client", "No method call in the SOAP body");
                return;
            }

            Func<string, string> arg = name =>
            {
                var node = call.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
                return node == null ? "" : node.InnerText;
            };

            try
            {
                string result;
                switch (call.LocalName)
                {
                    case "Search":
                        result = Search(arg("bsProject"), arg("bsSentence"));
                        break;
                    case "RoboWindow":
                        result = RoboWindow(arg("bsType"), arg("bsData"), arg("bsData2"));
                        break;
                    default:
                        Fault(context.Response, "soap:Client", "Unknown method " + call.LocalName);
                        return;
                }
                Respond(context.Response, call.LocalName, result);
            }
            catch (ArgumentException e)
            {
                Fault(context.Response, "soap:Client", e.Message);
            }
        }

        /// <summary>
        /// Ranks every topic of the project by how often the words of the sentence occur in it.
        /// </summary>
        public string Search(string project, string sentence)
        {
            string folder = ProjectFolder(project);
            string[] words = sentence.ToLowerInvariant().Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            var hits = new List<Tuple<int, string, string, string>>();
            foreach (string file in Directory.GetFiles(folder, "*.htm*", SearchOption.AllDirectories))
            {
                string html = File.ReadAllText(file);
                string text = Regex.Replace(Regex.Replace(html, "<(script|style|title)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]+>", " ");
                text = WebUtility.HtmlDecode(Regex.Replace(text, "\\s+", " ")).Trim();
                string lower = text.ToLowerInvariant();
                int rank = words.Sum(w => Regex.Matches(lower, Regex.Escape(w)).Count);
                if (rank == 0)
                    continue;

                var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                hits.Add(Tuple.Create(rank, title.Success ? title.Groups[1].Value.Trim() : Path.GetFileNameWithoutExtension(file),
                    project + "/" + RelativePath(folder, file), text.Length > 150 ? text.Substring(0, 150) : text));
            }

            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("Search");
                w.WriteStartElement("Results");
                foreach (var hit in hits.OrderByDescending(h => h.Item1))
                {
                    w.WriteStartElement("SearchResults");
                    w.WriteElementString("Rank", hit.Item1.ToString());
                    w.WriteElementString("Title", hit.Item2);
                    w.WriteElementString("URL", hit.Item3);
                    w.WriteElementString("Summary", hit.Item4);
                    w.WriteElementString("Type", "Topic");
                    w.WriteElementString("Image", "");
                    w.WriteElementString("Frame", "");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// The window for a topic: type "Context" looks the id (data2) up in the project's
        /// context.map, type "Topic" names the topic path (data2) itself.
        /// </summary>
        public string RoboWindow(string type, string project, string data2)
        {
            string folder = ProjectFolder(project);
            string topic;
            if (type.Equals("Context", StringComparison.OrdinalIgnoreCase))
            {
                string map = Path.Combine(folder, "context.map");
                topic = File.Exists(map)
                    ? File.ReadAllLines(map).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2 && p[0].Trim() == data2.Trim()).Select(p => p[1].Trim()).FirstOrDefault()
                    : null;
                if (topic == null)
                    throw new ArgumentException("No topic for context id " + data2 + " in project " + project);
            }
            else if (type.Equals("Topic", StringComparison.OrdinalIgnoreCase))
                topic = data2;
            else
                throw new ArgumentException("Unknown selection type " + type);

            if (!File.Exists(Path.Combine(folder, topic)))
                throw new ArgumentException("No topic " + topic + " in project " + project);

            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("Window");
                w.WriteAttributeString("Name", project);
                w.WriteAttributeString("UseProp", "0");
                w.WriteAttributeString("URL", project + "/" + topic.Replace('\\', '/'));
                w.WriteStartElement("Style");
                // Window style and position are fixed values here, whatever window settings the
                // help project itself defines.
                foreach (string bar in new[] { "Toolbar", "Location", "Directories", "Status", "Scrollbars", "Menubar", "Resizable" })
                    w.WriteAttributeString(bar, "1");
                w.WriteEndElement();
                w.WriteStartElement("Location");
                foreach (var pos in new[] { Tuple.Create("Left", 5), Tuple.Create("Top", 5), Tuple.Create("Width", 90), Tuple.Create("Height", 90) })
                {
                    w.WriteAttributeString(pos.Item1, pos.Item2.ToString());
                    w.WriteAttributeString(pos.Item1 + "Type", "0");
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        string ProjectFolder(string project)
        {
            string folder = Path.GetFullPath(Path.Combine(m_root, project));
            if (project.Length == 0 || !folder.StartsWith(m_root) || !Directory.Exists(folder))
                throw new ArgumentException("No help project " + project);
            return folder;
        }

        static string RelativePath(string folder, string file)
        {
            return file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        void ServeFile(HttpListenerResponse response, string relative)
        {
            string file = Path.GetFullPath(Path.Combine(m_root, relative));
            if (!file.StartsWith(m_root) || !File.Exists(file))
                Reply(response, 404, "text/plain", "Not found");
            else
                Reply(response, 200, "text/html", File.ReadAllText(file));
        }

        static void Respond(HttpListenerResponse response, string method, string result)
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteAttributeString("soap", "encodingStyle", SoapNs, "http://schemas.xmlsoap.org/soap/encoding/");
                w.WriteStartElement("tns", method + "Response", ServiceNs);
                w.WriteStartElement("return");
                w.WriteAttributeString("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance", "xsd:string");
                w.WriteString(result);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            Reply(response, 200, "text/xml; charset=utf-8", sb.ToString());
        }

        static void Fault(HttpListenerResponse response, string code, string message)
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement("soap", "Fault", SoapNs);
                w.WriteElementString("faultcode", code);
                w.WriteElementString("faultstring", message);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            Reply(response, 500, "text/xml; charset=utf-8", sb.ToString());
        }

        static void Reply(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
