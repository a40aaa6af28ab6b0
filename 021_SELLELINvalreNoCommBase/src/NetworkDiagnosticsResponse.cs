using System;
using System.Globalization;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class NetworkDiagnosticsResponse : CommandResponse
    {
        public bool lineReceived;
        public string strLine;
        public int id;
        /// <summary>
        /// The complete and aborted flags are separate; an aborted run reports both as true.
        /// </summary>
        public bool complete; // true if the command has been completed, either due to the command completing normally or the response processor sending an abort message.
        public bool aborted;

        public NetworkDiagnosticsResponse()
        { }

        /// <summary>
        /// This constructor does not call the base with a command id, so it leaves the base
        /// response fields at their defaults.
        /// </summary>
        private NetworkDiagnosticsResponse(int id, bool lineReceived, string strLine, bool complete, bool aborted)
        {
            this.lineReceived = lineReceived;
            this.strLine = strLine;
            this.id = id;
            this.complete = complete;
            this.aborted = aborted;

        }

        /// <summary>
        /// Create a response from an xml element
        /// </summary>
        /// <param name="elem">an xml element containing data for this command</param>
        public NetworkDiagnosticsResponse(IXmlElement elem)
            : base(elem)
        {
            // Attribute names are case-sensitive and mixed ("id", "LineReceived", "complete").
            // They must match Export exactly, or parsing throws.
            id = int.Parse(elem.GetAttribute("id"), CultureInfo.InvariantCulture);
            lineReceived = bool.Parse(elem.GetAttribute("LineReceived"));
            strLine = elem.GetAttribute("Line");
            complete = bool.Parse(elem.GetAttribute("complete"));
            aborted = bool.Parse(elem.GetAttribute("aborted"));
        }

        /// <summary>
        /// Create an XML element from this instance.
        /// </summary>
        /// <param name="doc">the root XML document</param>
        /// <returns>an XML element containing data for this command</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "NetworkDiagnosticsResponse");
            elem.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("LineReceived", lineReceived.ToString());
            // A null line is passed to SetAttribute as-is.
            elem.SetAttribute("Line", strLine);
            elem.SetAttribute("complete", complete.ToString());
            elem.SetAttribute("aborted", aborted.ToString());

            return elem;
        }
    }
}
