using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// The response to a ListLocksCommand
    /// </summary>
    public class ListLocksResponse : CommandResponse {
        /// <summary>
        /// The locks.
        /// </summary>
        private IList<Lock> locks;

        /// <summary>
        /// The locks.
        /// </summary>
        public IList<Lock> Locks {
            get { return locks; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cmdId">The command id this matches.</param>
        /// <param name="locks">The locks</param>
        /// <param name="status">The response status.</param>
        public ListLocksResponse(int cmdId, IList<Lock> locks, CommandResponse.CommandStatus status) : base(cmdId, status) {
            // Unlike most responses here, the status is supplied by the caller rather than fixed.
            this.locks = locks;
        }

        /// <summary>
        /// Create a list locks response from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListLocksResponse(XmlElement elem) : base(elem) {
            // Starts empty, so a response with no Lock children yields an empty list.
            locks = new List<Lock>();
            foreach (XmlElement lockElem in elem.SelectNodes("Lock")) {
                locks.Add(new Lock(lockElem));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListLocksResponse");
            // locks must be non-null here. Each element must be named Lock for the xml constructor
            // to read it back.
            foreach (Lock l in locks) {
                elem.AppendChild(l.Export(doc));
            }
            return elem;
        }
    }
}
