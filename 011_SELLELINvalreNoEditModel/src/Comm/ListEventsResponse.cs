using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm {
    /// <summary>
    /// The response to a ListEventsCommand.
    /// </summary>
    public class ListEventsResponse : CommandResponse, IXMLExportable {
        /// <summary>
        /// True if there's a major issue happening that should get the user's attention.
        /// </summary>
        public bool NeedsAttention;

        /// <summary>
        /// The recent events.
        /// </summary>
        public IList<EventEntry> Events = new List<EventEntry>();

        /// <summary>
        /// Create a ListEvents response.
        /// </summary>
        /// <param name="cmdId">The command ID of the ListEvents command that generated this response.</param>
        /// <param name="needsAttention">True if there's a major issue that should get the user's attention.</param>
        /// <param name="events">The recent events.</param>
        public ListEventsResponse(int cmdId, bool needsAttention, IList<EventEntry> events) : base(cmdId, CommandStatus.ListedEvents) {
            this.NeedsAttention = needsAttention;
            // Replaces the initial empty list with the caller's list, which is held by reference.
            this.Events = events;
        }

        /// <summary>
        /// Create a ListEventsResponse from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListEventsResponse(XmlElement elem) : base(elem) {
            // Required: bool.Parse throws when NeedsAttention is missing or is not True or False.
            this.NeedsAttention = bool.Parse(elem.GetAttribute("NeedsAttention"));
            // Adds to the list created by the field initializer, so a response with no entries
            // yields an empty list.
            foreach (XmlElement eventElem in elem.SelectNodes("EventEntry")) {
                this.Events.Add(new EventEntry(eventElem));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListEventsResponse");

            // Written as True or False, which bool.Parse reads back.
            elem.SetAttribute("NeedsAttention", this.NeedsAttention.ToString());

            foreach (EventEntry evnt in this.Events) {
                // Each entry's element must be named EventEntry for the xml constructor to pick it
                // up. Order is preserved.
                elem.AppendChild(evnt.Export(doc));
            }
            return elem;
        }
    }
}
