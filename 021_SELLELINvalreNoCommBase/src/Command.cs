/*
 * Defines the base for commands that a client sends and a command handler executes. Each command
 * writes itself to an XML element through Export and is rebuilt from one through the constructor
 * that takes an element, with CmdId carried both ways. Virtual members describe how the command
 * maps onto HTTP requests, including an indexed set for commands that span several requests.
 * ConvertResponse and ConvertBinaryResponse turn the reply back into a CommandResponse through a
 * CommandFactorySet. The defaults describe a GET with empty bodies that succeeds, and static
 * helpers write to two named log4net loggers and build an audit text from XML differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using log4net;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public abstract class Command:IXMLExportable
    {
        /// <summary>
        /// Loggers are looked up by name, so log4net configuration for SystemLog and AuditLog
        /// decides where the messages from SystemLog() and AuditLog() end up.
        /// </summary>
        public static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
        public static readonly ILog auditLog = LogManager.GetLogger("AuditLog");

        /// <summary>
        /// These are the integer codes returned by HTTPMethod and GetHTTPMultiCmdMethod.
        /// HTTPCommandMethod uses the same values, so casting between the int and the enum keeps
        /// the meaning; for example, 3 is Put.
        /// </summary>
        public const int HTTPGETMethod = 0;
        public const int HTTPPOSTMethod = 1;
        public const int HTTPPOSTXmlMethod = 2;
        public const int HTTPPUTMethod = 3;
        public const int HTTPDELETEMethod = 4;

        public enum HTTPCommandMethod { Get = HTTPGETMethod, Post = HTTPPOSTMethod, PostXml = HTTPPOSTXmlMethod, Put = HTTPPUTMethod, Delete = HTTPDELETEMethod }

        public bool IsSystemCommand = false;

        private int cmdId;
        private string url;
        /// <summary>
        /// Each subclass supplies its own rule: EnumCommand allows everyone, while the role
        /// commands ask the provider for ADMIN.
        /// </summary>
        public abstract bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg);

        /// <summary>
        /// Returns a CommandStatus as an int. The default is Success, which is 0 because it is the
        /// first enum member, so reordering CommandStatus changes what this value means.
        /// </summary>
        public virtual int WillRequireRestart(ConfigBase config)
        {
            return (int)CommandResponse.CommandStatus.Success;
        }

        public virtual bool NotifyAllClients { get { return false; } }
        public virtual bool SaveState { get { return false; } }
        public virtual bool SaveStartStates { get { return false; } }
        public virtual bool ExportLogConfig { get { return false; } }

        public virtual bool AllowBeforeLogin { get { return false; } }

        /// <summary>
        /// This id is copied into the responses built by the default Execute and
        /// ConvertBinaryResponse. It stays 0 when the parameterless constructor is used.
        /// </summary>
        public int CmdId
        {
            get { return cmdId; }
            set { cmdId = value; }
        }

        /// <summary>
        /// Subclasses that compute their URL, such as AddRoleCommand, override only the getter, so
        /// a value assigned here is stored but then ignored by them.
        /// </summary>
        public virtual string URL
        {
            get {  return url;  }
            set { url = value; }
        }

        public virtual int HTTPMethod { get{ return HTTPGETMethod; }}
        
        /// <summary>
        /// When the reply has more than one line, only the second line is parsed. For
        /// "42\n&lt;CommandResponse .../&gt;" the element on line two is read, and any third or
        /// later line is dropped, so the XML has to fit on one line.
        /// </summary>
        public virtual CommandResponse ConvertResponse(string strResponse, CommandFactorySet commandFactories)
        {
            string[] responseStr = strResponse.Split(new char[]{'\n'});
            string respXMLStr;
            
            // The first line may be the HTTP body length information from a GET or PUT
            if (responseStr.Length > 1)
            {
                respXMLStr = responseStr[1];
            }
            else
            {
                respXMLStr = strResponse;
            }

            IXmlDocument xmlDoc = new XmlDocumentImpl();
            xmlDoc.Load(new StringReader(respXMLStr));
            // The factory set receives the parsed root element and builds the response object from
            // it.
            CommandResponse response = commandFactories.CreateCommandResponse(xmlDoc.DocumentElement);

            return response;
        }

        /// <summary>
        /// The default ignores the bytes and reports Success for this CmdId. A command whose binary
        /// data matters has to override it.
        /// </summary>
        public virtual CommandResponse ConvertBinaryResponse(byte[] data, CommandFactorySet commandFactories)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        public virtual bool IsHTTPDataBinary { get { return false; } }
        public virtual bool HTTPRetry { get { return false; } }
        public virtual string HTTPPostData { get { return ""; } }
        public virtual string HTTPPutData { get { return ""; } }
        public virtual byte[] HTTPBinaryData { get { return new byte[0]; } }
        public virtual string HTTPHeader { get { return "Content-Type: application/text; charset=utf-8"; } }

        /// <summary>
        /// These hooks cover commands split into several HTTP requests: HTTPMultiCmdNum gives the
        /// count, and each method below takes a request index. The default of -1 from
        /// GetHTTPMultiCmdMethod matches none of the method constants.
        /// </summary>
        public virtual int HTTPMultiCmdNum { get { return 0; } }
        public virtual int GetHTTPMultiCmdMethod(int index) { return -1; }
        public virtual string GetHTTPMultiCmdURL(int index) { return ""; }
        public virtual bool HTTPMultiCmdRetry(int index) { return false; }
        public virtual bool IsHTTPMultiDataBinary(int index) { return false; }
        public virtual string GetHTTPMultiPostData(int index) { return ""; }
        public virtual string GetHTTPMultiPutData(int index) { return ""; }

        /// <summary>
        /// Both multi-response converters ignore the index and delegate to the single-response
        /// versions. A subclass that overrides only ConvertResponse therefore gets the same parsing
        /// for every request.
        /// </summary>
        public virtual CommandResponse ConvertMultiResponse(int index, string strResponse, CommandFactorySet commandFactories)
        {
            return ConvertResponse(strResponse, commandFactories);
        }
        public virtual CommandResponse ConvertMultiBinaryResponse(int index, byte[] data, CommandFactorySet commandFactories)
        {
            return ConvertBinaryResponse(data, commandFactories);
        }

        public Command()
        {
        }

        /// <summary>
        /// Parses with the invariant culture to match Export. A non-numeric or out-of-range CmdId
        /// makes int.Parse throw.
        /// </summary>
        public Command(IXmlElement elem)
        {
            cmdId = int.Parse(elem.GetAttribute("CmdId"), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes only the element and CmdId. Subclasses call this first and then add a Type
        /// attribute and their own fields, which must match what their XML constructors read back.
        /// </summary>
        public virtual IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement( "Command" );
            elem.SetAttribute("CmdId", cmdId.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public virtual CommandResponse Execute(string username, ConfigBase cfg)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        public void AuditLog(string msg)
        {
            auditLog.Info(msg);
        }

        public void SystemLog(string msg)
        {
            // Every message goes out at Error level, whatever its content.
            systemLog.Error(msg);
        }

        /// <summary>
		/// This function writes the input command/request to XML and
		/// then reads it back to get a new instance of the command/request.
		/// The command will not have any state that isn't represented in
		/// the XML representation of the command.
		/// </summary>
        public Command CleanCommand(CommandFactorySet commandFactories)
        {
            // The copy is built only from the exported element, so any field that Export does not
            // write comes back as whatever the XML constructor assigns.
            IXmlDocument doc = new XmlDocumentImpl();
            IXmlElement xmlCmd = this.Export(doc);

            return commandFactories.CreateCommand(xmlCmd);
        }

        /// <summary>
        /// This function compares the oldValue and newValue of an object and generates
        /// a log message listing changed attributes or child data.
        /// The object type must implement XMLExport so we can compare the XML
        /// representation of both objects.  The current implementation
        /// includes all attributes and child element data.
        /// </summary>
        public static string GenerateAuditLogChanges(IXMLExportable oldValue, IXMLExportable newValue)
        {
            // Each object is exported into its own document, and the path starts at the old root's
            // name. Changing attribute Port from 80 to 81 on a root named Endpoint yields "Changed
            // Endpoint Port from 80 to 81".
            IXmlDocument doc = new XmlDocumentImpl();
            IXmlElement oldElem = oldValue.Export(doc);

            IXmlDocument doc2 = new XmlDocumentImpl();
            IXmlElement newElem = newValue.Export(doc2);

            StringBuilder buf = new StringBuilder();
            string path = oldElem.Name;

            DoXMLDiff(buf, oldElem, newElem, path);
            return buf.ToString();
        }

        /// <summary>
        /// Compares attributes first, then child elements grouped by name, then CDATA sections.
        /// Child nodes that are neither elements nor CDATA are skipped.
        /// </summary>
        public static void DoXMLDiff(StringBuilder buf, IXmlElement oldElem, IXmlElement newElem, string path)
        {
            foreach (IXmlAttribute a in oldElem.Attributes)
            {
                string newAttr = newElem.GetAttribute(a.Name);
                // A missing attribute and an empty one are treated alike, so "a" becoming absent
                // is reported as removed rather than changed.
                if (string.IsNullOrEmpty(newAttr) && !string.IsNullOrEmpty(a.Value))
                {
                    buf.Append("Removed attr " + a.Name + " from " + path + '\n');
                }
                else if (newAttr != a.Value)
                {
                    buf.Append("Changed " + path + " " + a.Name + " from " + a.Value + " to " + newAttr + '\n');
                }
            }
            foreach (IXmlAttribute a in newElem.Attributes)
            {
                // Only attributes that were empty or absent before count as added, because changed
                // ones were already reported by the first loop.
                if (!string.IsNullOrEmpty(a.Value) && string.IsNullOrEmpty(oldElem.GetAttribute(a.Name)))
                {
                    buf.Append("Added attr " + a.Name + "=" + a.Value + " to " + path + '\n');
                }
            }
            Set<string> elemNames = new Set<string>();
            List<IXmlCDataSection> oldCDATA = new List<IXmlCDataSection>();
            List<IXmlCDataSection> newCDATA = new List<IXmlCDataSection>();
            foreach (IXmlNode n in oldElem.ChildNodes)
            {
                IXmlCDataSection cdata = n as IXmlCDataSection;
                if (cdata != null)
                {
                    oldCDATA.Add(cdata);
                    continue;
                }
                IXmlElement e = n as IXmlElement;
                if (e != null)
                {
                    elemNames.Add(e.Name);
                }
            }
            foreach (IXmlNode n in newElem.ChildNodes)
            {
                IXmlCDataSection cdata = n as IXmlCDataSection;
                if (cdata != null)
                {
                    newCDATA.Add(cdata);
                    continue;
                }
                IXmlElement e = n as IXmlElement;
                if (e != null)
                {
                    elemNames.Add(e.Name);
                }
            }
            // Children are matched by name and position. With three old Route children and two new
            // ones, Route[3] is reported removed and Route[1] and Route[2] are compared
            // recursively. An insertion at the front therefore shows up as changes to each
            // following sibling plus an addition at the end.
            foreach (string name in elemNames)
            {
                // Indexes in paths and messages are 1-based.
                string childPath = path + '/' + name;
                IXmlNodeList oldChildNodes = oldElem.SelectNodes(name);
                IXmlNodeList newChildNodes = newElem.SelectNodes(name);
                for (int i = newChildNodes.Count; i < oldChildNodes.Count; i++)
                {
                    buf.Append("Removed element " + childPath + "[" + (i + 1) + "]:\n" + oldChildNodes[i].OuterXml + '\n');
                }
                for (int i = oldChildNodes.Count; i < newChildNodes.Count; i++)
                {
                    buf.Append("Added element " + childPath + "[" + (i + 1) + "]:\n" + newChildNodes[i].OuterXml + '\n');
                }
                int overlapCount = Math.Min(oldChildNodes.Count, newChildNodes.Count);
                for (int i = 0; i < overlapCount; i++)
                {
                    DoXMLDiff(buf, (IXmlElement)oldChildNodes[i], (IXmlElement)newChildNodes[i], childPath + '[' + (i + 1) + ']');
                }
            }
            // CDATA sections are compared pairwise only when both sides have the same count.
            // Otherwise one message is written that does not say which section differs.
            if (oldCDATA.Count > newCDATA.Count)
            {
                buf.Append("Deleted one or more CDATA elements");
            }
            else if (oldCDATA.Count < newCDATA.Count)
            {
                buf.Append("Added one or more CDATA element");
            }
            else
            {
                for (int i = 0; i < oldCDATA.Count; i++)
                {
                    IXmlCDataSection oc = oldCDATA[i];
                    IXmlCDataSection nc = newCDATA[i];
                    if (oc.Value != nc.Value)
                    {
                        buf.Append("CDATA element at " + path + " changed from " + oc.Value + " to " + nc.Value + '\n');
                    }
                }
            }
        }
    }
}
