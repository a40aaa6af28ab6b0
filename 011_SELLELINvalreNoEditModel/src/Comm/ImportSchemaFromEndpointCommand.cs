using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// This command will import schema information from an endpoint.  It will optionally update the schema on the given endpoint.
    /// </summary>
    public class ImportSchemaFromEndpointCommand : Command {
        /// <summary>
        /// The adapter to import schemas from.
        /// </summary>
        public Adapter Adapter;

        /// <summary>
        /// The endpoint to import schemas for (also used to set the schema on).
        /// </summary>
        public Endpoint Endpoint;

        /// <summary>
        /// Create an import schema command.
        /// </summary>
        /// <param name="adapter">The adapter to import schemas from.</param>
        /// <param name="endpoint">The endpoint to import schemas for (also used to set the schema on).</param>
        public ImportSchemaFromEndpointCommand(Adapter adapter, Endpoint endpoint){
            this.Adapter = adapter;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// Create an import schema command from xml.
        /// </summary>
        /// <param name="configObjectFactory">The factory to use to create config elements.</param>
        /// <param name="elem">Element to load from.</param>
        public ImportSchemaFromEndpointCommand(IConfigObjectFactory configObjectFactory, XmlElement elem) : base(elem){
            XmlElement adapterElem = (XmlElement)elem.SelectSingleNode("Adapter");
            if (adapterElem != null) {
                // Both children are optional. A missing one leaves Adapter or Endpoint null.
                this.Adapter = configObjectFactory.CreateAdapter(null, adapterElem);
            }
            XmlElement endpointElem = (XmlElement)elem.SelectSingleNode("Endpoint");
            if (endpointElem != null) {
                this.Endpoint = configObjectFactory.CreateEndpoint(null, endpointElem);
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ImportSchemaFromEndpointCommand");
            // Null fields are skipped, which matches the optional children read by the xml
            // constructor.
            if (this.Adapter != null) {
                elem.AppendChild(this.Adapter.Export(doc));
            }
            if (this.Endpoint != null) {
                elem.AppendChild(this.Endpoint.Export(doc));
            }
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            // Requires the global EDIT permission only. Unlike the database listing commands, no
            // per-adapter permission is accepted.
            if (provider.CheckPermission(username, Security.Permission.EDIT.Name)) return true;
            return false;
        }

        //Docs from base class.
        //Executes the command.
        public override CommandResponse Execute(string username, Config config) {
            try {
                IList<string> messages = new List<string>();

                // The command's adapter is assigned to the endpoint before importing so that the
                // import uses it. A null Endpoint throws here, and the catch below reports that as
                // a failed import.
                Endpoint.Adapter = Adapter;

                string msg = Endpoint.ImportSchemaFromEndpoint();
                // A null or empty message is dropped, so a successful import may return an empty
                // list.
                if (!string.IsNullOrEmpty(msg))
                    messages.Add(msg);

                return new StringListResponse(CmdId, messages);
            } catch (System.Exception e) {
                // Any exception becomes a Failure response that carries its message. It is logged
                // at Info level, not as an error.
                string msg = "Schema import failed due to exception: " + e.Message;
                SystemLog.Info(msg, e);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure, msg);
            }
        }
    }
}
