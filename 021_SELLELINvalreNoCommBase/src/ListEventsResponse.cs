/*
 * A reply listing event entries together with a needs-attention flag, created with the
 * ListedEvents status. It converts to and from XML: each event becomes an EventEntry child element
 * on export, and loading reads those children back in document order.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Response to a ListCommand.
    /// </summary>
    public class ListEventsResponse : CommandResponse, IXMLExportable
    {
        public bool NeedsAttention;
        /// <summary>
        /// The initializer gives the XML constructor an empty list to fill. The other constructor
        /// replaces it with the caller's list itself, so later changes to that list show up here.
        /// </summary>
        public IList<EventEntry> Events = new List<EventEntry>();

        public ListEventsResponse(int cmdId, bool needsAttention, IList<EventEntry> events)
            : base(cmdId, CommandStatus.ListedEvents)
        {
            NeedsAttention = needsAttention;
            Events = events;
        }

        public ListEventsResponse(IXmlElement elem)
            : base(elem)
        {
            // bool.Parse throws if NeedsAttention is missing or is not boolean text.
            NeedsAttention = bool.Parse(elem.GetAttribute("NeedsAttention"));
            IXmlNodeList nodeList = elem.SelectNodes("EventEntry");
            foreach (IXmlElement childElem in nodeList)
            {
                Events.Add(new EventEntry(childElem));
            }
        }

        //Return an XmlElement which stores the data stored in this ListResponse
        //object. Use the given XmlDocument parameter to build an XmlElement.
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListEventsResponse");
            elem.SetAttribute("NeedsAttention", NeedsAttention.ToString());
            // The events are written in list order, which is the order the XML constructor
            // rebuilds them in.
            foreach (EventEntry eventEntry in Events)
                elem.AppendChild(eventEntry.Export(doc));
            return elem;
        }
    }
}
